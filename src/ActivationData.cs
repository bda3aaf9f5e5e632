/*
 * Holds an email, a machine id and an activation date as one settable record.
 */
using System;




using Newtonsoft.Json;



namespace DORRENO.CALTANOR.Common.Licensing

{
    internal class ActivationData

    {

        public string Email { get; set; }

        public string Id { get; set; }

        public DateTime ActivationDate { get; set; }

    }

}

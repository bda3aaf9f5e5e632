using System.Collections.Generic;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <summary>

    /// Contains information about a success or failure of a license request

    /// </summary>

    public class LicenseResult

    {

        /// <summary>

        /// True if the license request was successful

        /// </summary>

        public bool IsValid { get; set; }



        /// <summary>

        /// If the license was not successful a validation message for the user

        /// </summary>

        public string ValidationMessage { get; set; }



        /// <summary>

        /// If the license was successful the retrieved licenses

        /// </summary>

        public List<CaltanorLicense> Licenses { get; set; }

    }

}

using System;

using System.Net;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <summary>

    /// A web client for our server that uses a larger timeout duration

    /// </summary>

    internal class ExtendedWebClient : WebClient

    {

        /// <summary>

        /// Gets or sets the timeout duration for the client

        /// </summary>

        public int Timeout { get; set; }



        /// <summary>

        /// Creates a new instance of the <see cref="ExtendedWebClient"/> class

        /// </summary>

        public ExtendedWebClient()

        {

            // The default of 600000 ms is ten minutes. LicenseInterface always creates its clients
            // with 10000 ms, which is ten seconds.
            Timeout = 600000;

        }



        /// <summary>

        /// Overrides the underling method to allow for a longer timeout

        /// </summary>

        /// <param name="address">The address to request</param>

        /// <returns>The request object</returns>

        protected override WebRequest GetWebRequest(Uri address)

        {

            var request = base.GetWebRequest(address);

            // This throws rather than returning null, so every request that comes back carries the
            // configured timeout.
            if (request == null) throw new Exception("Failed to get request from WebClient Base");

            // The timeout is applied per request, so each UploadValues call uses the current
            // value.
            request.Timeout = Timeout;

            // ReSharper disable once PossibleNullReferenceException

            return request;

        }

    }

}

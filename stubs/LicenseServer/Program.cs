// Stand-in for the licence server, which is not rebuilt here. It always refuses:
// every request gets a LicenseResult in JSON with IsValid false and a message that
// names the form's "f" (activate, createlicense, getall, ...); it never hands out a licence.
// Start: LicenseServer.exe http://127.0.0.1:8765/ and set LICENSE_SERVER_URL to that address.
using System;

using System.IO;

using System.Net;

using System.Text;

using System.Threading;

using System.Threading.Tasks;

using System.Web;

using Newtonsoft.Json;



namespace LicenseServer

{

    /// <summary>

    /// A licence server stand-in that refuses every request

    /// </summary>

    public static class Program

    {

        private static void Main(string[] args)

        {

            Start(args[0]);

            Console.WriteLine("License server stand-in listening on " + args[0]);

            Thread.Sleep(Timeout.Infinite);

        }



        /// <summary>

        /// Starts listening on a prefix and refusing every request, in the background

        /// </summary>

        /// <param name="prefix">The prefix to listen on, such as http://127.0.0.1:8765/</param>

        /// <returns>The listener; stopping it ends the stand-in</returns>

        public static HttpListener Start(string prefix)

        {

            var listener = new HttpListener();

            listener.Prefixes.Add(prefix);

            listener.Start();

            Task.Run(() =>

            {

                while (listener.IsListening) Refuse(listener.GetContext());

            });

            return listener;

        }



        private static void Refuse(HttpListenerContext context)

        {

            string form;

            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))

                form = reader.ReadToEnd();

            var result = new

            {

                IsValid = false,

                ValidationMessage = "The license server stand-in refuses '" + HttpUtility.ParseQueryString(form)["f"] + "'."

            };

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));

            context.Response.ContentType = "application/json";

            context.Response.OutputStream.Write(body, 0, body.Length);

            context.Response.Close();

        }

    }

}

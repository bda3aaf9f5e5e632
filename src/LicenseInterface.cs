using System;

using System.Collections.Generic;

using System.Collections.Specialized;

using System.Linq;

using System.Text;

using System.Threading.Tasks;

using Newtonsoft.Json;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <summary>

    /// This class serves as the main line of communication from the attached software to the RendaBex

    /// module.  All communication should pass through this class

    /// </summary>

    public class LicenseInterface : IDisposable

    {

        /// <summary>

        /// The receiver url for our license requests

        /// </summary>

        // ReSharper disable InconsistentNaming

        private readonly string _receiver = Environment.GetEnvironmentVariable("LICENSE_SERVER_URL") ?? "https://www.licensing.example/appres/lic/CaltanorLicenseModule.php";

        /// <summary>
        /// This value is sent as the "v" field of every request to the receiver.
        /// </summary>
        private const string _v = "REPLACE_WITH_SERVER_ACCESS_KEY";

        // ReSharper restore InconsistentNaming



        /// <summary>

        /// Gets or sets the currently stored license after validation

        /// </summary>

        public CaltanorLicense License { get; set; }



        /// <summary>

        /// Checks if the local license is valid.  If a valid license is found it returns

        /// true.  If a valid license is not found it runs the standard registration

        /// and activation dialog

        /// </summary>

        /// <param name="id">The unique PC id</param>

        /// <param name="softwareCode">The software code</param>

        /// <param name="softwareName">The name of the software to show to the user</param>

        /// <param name="softwareVersion">

        /// The current software version. In major.minor.build format

        /// </param>

        /// <param name="softwareIconPath">Optional - The path to an image file to display</param>

        /// <param name="parentSoftwareVersion">Optional - The version of the parent application</param>

        /// <param name="expirationReminderDays">

        /// Optional - A maximum duration for showing an expiration reminder.  If set to a positive

        /// value then a reminder will be shown once per day if the license expires within that

        /// amount of days considering today as a possible expiration day.

        /// </param>

        /// <returns>True if a valid license is found, false if a license was not ound and the user did not register</returns>

        public bool CheckLicenseValidity(string id, string softwareCode, string softwareName, string softwareVersion,

            string softwareIconPath = "", string parentSoftwareVersion = "", int expirationReminderDays = 14)

        {

            // The lookup uses only id and software code. The first matching cache file wins,
            // whatever email it holds.
            License = LocalCacheInterface.GetLicense(id.Trim(), softwareCode.Trim());

            // With no cached license, the modal registration window runs and its license is taken
            // if activation succeeded.
            if (License == null)

            {

                var aw = new Wnd_Register(new ActivationDialogVM(this)

                {

                    Id = id.Trim(),

                    SoftwareCode = softwareCode,

                    SoftwareName = softwareName,

                    ProductImage = String.IsNullOrEmpty(softwareIconPath) ? null : softwareIconPath,

                    SoftwareVersion = softwareVersion,

                    ParentSoftwareVersion = parentSoftwareVersion

                });

                // ShowDialog blocks until the window closes. The dialog result is not read; only
                // the view model's License decides the outcome.
                aw.ShowDialog();

                var avm = aw.DataContext as ActivationDialogVM;

                // Cancelling, closing the window or failing to activate all leave License null,
                // and the method returns false.
                if (avm == null || avm.License == null) return false;

                License = avm.License;

            }

            // A license counts as expired only when its expiration is before today, so one
            // expiring today still passes.
            if (License == null || License.Expiration < DateTime.Today) return false;

            // An expiration at midnight three days ahead gives 3.0. At noon it gives 3.5, which
            // Ceiling below shows as 4.
            var days = (License.Expiration - DateTime.Today).TotalDays;

            // A negative window turns the reminder off. With the default of 14, a license with 14
            // days or fewer left shows the reminder on every call.
            if (expirationReminderDays < 0 || days > expirationReminderDays) return true;

            // Show, not ShowDialog, so the reminder does not block and true is returned at once.
            new Dlg_Reminder(new ReminderVM

            {

                ProductImage = String.IsNullOrEmpty(softwareIconPath) ? null : softwareIconPath,

                SoftwareName = softwareName,

                RemainingDays = (int)Math.Ceiling(days)

            }).Show();

            return true;

        }



        /// <summary>

        /// Generates a number of licenses that will be uploaded to the server in an asynchronous fashion

        /// </summary>

        /// <param name="quantity">The number of seats the licenses will have</param>

        /// <param name="softwareCodes">

        /// The software codes that the licenses will have access to

        /// </param>

        /// <param name="emailAddresses">The email addresses to pregenerate licenses for</param>

        /// <param name="expiration">The expiration date for the license</param>

        /// <returns>An asynchronously updated list with license results</returns>

        public async Task<List<LicenseResult>> GenerateLicensesAsync(

            int quantity, IEnumerable<string> softwareCodes, IEnumerable<string> emailAddresses,

            DateTime expiration)

        {

            // Zero passes this check; only negative quantities are rejected.
            if (quantity < 0) throw new ArgumentException("quantity must be a positive integer", "quantity");

            if (softwareCodes == null) throw new ArgumentNullException("softwareCodes");

            if (emailAddresses == null) throw new ArgumentNullException("emailAddresses");

            // DateTime.MinValue is treated as an unset expiration and reported as a null argument.
            if (expiration == DateTime.MinValue) throw new ArgumentNullException("expiration");



            var results = new List<LicenseResult>();

            // The codes are materialized once, so the sequence is not enumerated again for every
            // email.
            var lstSWCodes = softwareCodes as IList<string> ?? softwareCodes.ToList();

            // One request per email. Each email adds exactly one entry to results, in input order,
            // whether it succeeds or fails.
            foreach (var email in emailAddresses)

            {

                // The expiration is sent as yyyy.MM.dd, and the codes are joined with "|": codes A
                // and B become "A|B".
                var vals = new NameValueCollection

                {

                    {"v", _v},

                    {"f", "createlicense"},

                    {"email", email},

                    {"qty", quantity.ToString()},

                    {"exp", expiration.ToString("yyyy.MM.dd")},

                    {"sw",String.Join("|",lstSWCodes)}

                };

                var success = false;

                // The blocking upload runs on a pool thread. Awaiting inside the loop keeps
                // requests sequential, so results is never added to concurrently.
                await Task.Run(() =>

                {

                    // At most _serverRetries (5) attempts per email; the break after the try ends
                    // the loop on the first success.
                    for (var i = 0; i < _serverRetries; i++)

                    {

                        try

                        {

                            var result =

                                JsonConvert.DeserializeObject<LicenseResult>(

                                    Encoding.UTF8.GetString(_client.UploadValues(_receiver, vals)));

                            results.Add(result);

                            success = true;

                        }

                        catch

                        {

                            // Any failure, including a response that does not parse, replaces the
                            // shared client before the next attempt, so a broken connection is not
                            // reused.
                            _client?.Dispose();

                            _client = new ExtendedWebClient { Timeout = 10000 };

                            continue;

                        }

                        break;

                    }

                });

                if (success) continue;

                // When every attempt failed, an invalid result is added so results still lines up
                // one-to-one with the emails.
                results.Add(new LicenseResult

                {

                    IsValid = false,

                    ValidationMessage =

                        "There was an error contacting the license server, no license could be obtained."

                });

            }

            return results;

        }



        /// <summary>

        /// Used to activate a license from the server

        /// </summary>

        /// <param name="email">The email address to activate for</param>

        /// <param name="id">The unique machine id</param>

        /// <param name="softwareCode">The software code</param>

        /// <param name="softwareVersion">The software version in major.minor.build</param>

        /// <param name="parentSoftwareVersion">

        /// Optional - The software version of the parent program.  This is used when

        /// a "companion" piece of software is licensed in conjunction with a parent.

        /// For instance, when the companion version can only be requested meant to

        /// be used with a specific version of the main program.

        /// </param>

        /// <returns>Information indicating if activation was successful.</returns>

        public LicenseResult ActivateLicenseOnline(string email, string id, string softwareCode, string softwareVersion, string parentSoftwareVersion)

        {

            // Empty strings are rejected the same way as null.
            if (String.IsNullOrEmpty(email)) throw new ArgumentNullException("email");

            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

            if (String.IsNullOrEmpty(softwareCode)) throw new ArgumentNullException("softwareCode");

            // ver and parVer may be empty and are sent exactly as given.
            var vals = new NameValueCollection

            {

                {"v", _v},

                {"f", "activate"},

                {"email", email},

                {"id", id},

                {"sw", softwareCode},

                {"ver",softwareVersion},

                {"parVer",parentSoftwareVersion}

            };

            // A successful attempt returns at once. A failed one swaps in a new client and
            // retries, up to five attempts in total.
            for (var i = 0; i < _serverRetries; i++)

            {

                try

                {

                    return JsonConvert.DeserializeObject<LicenseResult>(

                        Encoding.UTF8.GetString(_client.UploadValues(_receiver, vals)));

                }

                catch (Exception)

                {

                    _client?.Dispose();

                    _client = new ExtendedWebClient { Timeout = 10000 };

                }

            }

            // This is reached only when every attempt threw. Callers get an invalid result instead
            // of an exception.
            return new LicenseResult

            {

                IsValid = false,

                ValidationMessage =

                    "There was an error contacting the license server, no license could be obtained."

            };

        }



        /// <summary>

        /// Stores a license locally

        /// </summary>

        /// <param name="license">The license to store</param>

        /// <param name="id">The machine id</param>

        /// <param name="softwareCode">The software code</param>

        public void StoreLicenseLocal(CaltanorLicense license, string id, string softwareCode)

        {

            // This overwrites any cached file for the same email and software code. A null license
            // is ignored.
            LocalCacheInterface.SaveLicense(license, id, softwareCode);

        }



        /// <summary>

        /// Downloads a license from the license server

        /// </summary>

        /// <param name="softwareCodeFilter">

        /// Optional - The software code to filter licenses by.  An empty string

        /// returns all licenses

        /// </param>

        /// <returns>The result of downloading the license from the server</returns>

        public LicenseResult GetAllLicensesFromServer(string softwareCodeFilter = "")

        {

            var vals = new NameValueCollection

            {

                {"v", _v},

                {"f", "getall"},

                {"sw",softwareCodeFilter}

            };

            for (var i = 0; i < _serverRetries; i++)

            {

                try

                {
                    // The header is set inside the loop because each failed attempt replaces the
                    // client with one that has no headers.
                    _client.Headers.Add("user-agent", "CaltanorLicenseModule " + typeof(LicenseInterface).Assembly.GetName().Version);

                    return JsonConvert.DeserializeObject<LicenseResult>(

                        Encoding.UTF8.GetString(_client.UploadValues(_receiver, vals)));

                }

                catch (Exception)

                {

                    _client?.Dispose();

                    _client = new ExtendedWebClient { Timeout = 10000 };

                }

            }

            return new LicenseResult

            {

                IsValid = false,

                ValidationMessage =

                    "There was an error contacting the license server, no license could be obtained."

            };

        }



        /// <summary>

        /// Gets a license from the server for a given email

        /// </summary>

        /// <param name="email">The email address to check for a license</param>

        /// <returns>The result of downloading the license from the server</returns>

        public LicenseResult GetLicenseFromServer(string email)

        {

            if (String.IsNullOrEmpty(email)) throw new ArgumentNullException("email");

            var vals = new NameValueCollection

            {

                {"v", _v},

                {"f", "getlicense"},

                {"email", email}

            };

            for (var i = 0; i < _serverRetries; i++)

            {

                try

                {

                    return JsonConvert.DeserializeObject<LicenseResult>(

                        Encoding.UTF8.GetString(_client.UploadValues(_receiver, vals)));

                }

                catch

                {

                    _client?.Dispose();

                    _client = new ExtendedWebClient { Timeout = 10000 };

                }

            }

            return new LicenseResult

            {

                IsValid = false,

                ValidationMessage =

                    "There was an error contacting the license server, no license could be obtained."

            };

        }



        /// <summary>

        /// Updates a license on the server

        /// </summary>

        /// <param name="license">The license to update</param>

        /// <returns>The result of updating the license on the server</returns>

        public LicenseResult UpdateLicenseOnServer(CaltanorLicense license)

        {

            if (license == null) throw new ArgumentNullException("license");

            // The license travels as JSON with dates formatted yyyy.MM.dd, and it includes the
            // Dirty flag.
            var vals = new NameValueCollection

            {

                {"v", _v},

                {"f", "update"},

                {

                    "lic",JsonConvert.SerializeObject(license, new JsonSerializerSettings

                    {

                        DateFormatString = "yyyy.MM.dd"

                    })

                }

            };

            for (var i = 0; i < _serverRetries; i++)

            {

                try

                {

                    var result =

                    JsonConvert.DeserializeObject<LicenseResult>(

                        Encoding.UTF8.GetString(_client.UploadValues(_receiver, vals)));

                    // Dirty is cleared as soon as a response parses, even if that result reports
                    // IsValid false.
                    license.Dirty = false;

                    return result;

                }

                catch

                {

                    _client?.Dispose();

                    _client = new ExtendedWebClient { Timeout = 10000 };

                }

            }

            return new LicenseResult

            {

                IsValid = false,

                ValidationMessage =

                    "There was an error contacting the license server, license could not be updated."

            };

        }



        /// <summary>

        /// Deletes a license from the server

        /// </summary>

        /// <param name="license">The license to delete</param>

        /// <returns>The result of deleting the license on the server</returns>

        public LicenseResult DeleteLicenseOnServer(CaltanorLicense license)

        {

            if (license == null) throw new ArgumentNullException("license");

            var vals = new NameValueCollection

            {

                {"v", _v},

                {"f", "delete"},

                {

                    "lic",JsonConvert.SerializeObject(license, new JsonSerializerSettings

                    {

                        DateFormatString = "yyyy.MM.dd"

                    })

                }

            };

            for (var i = 0; i < _serverRetries; i++)

            {

                try

                {

                    var result =

                    JsonConvert.DeserializeObject<LicenseResult>(

                        Encoding.UTF8.GetString(_client.UploadValues(_receiver, vals)));

                    // As with update, Dirty is cleared once any response parses, whatever its
                    // IsValid value.
                    license.Dirty = false;

                    return result;

                }

                catch

                {

                    _client?.Dispose();

                    _client = new ExtendedWebClient { Timeout = 10000 };

                }

            }

            return new LicenseResult

            {

                IsValid = false,

                ValidationMessage =

                    "There was an error contacting the license server, license could not be deleted."

            };

        }



        /// <summary>

        /// Gets the encrypted data for a license for use as an activation string

        /// </summary>

        /// <param name="license">The license to get encrypted data for</param>

        /// <param name="id">The unique machine id</param>

        /// <param name="softwareCode">The software code</param>

        /// <returns>A string of random characters indicating the license and machine id</returns>

        public string GetEncryptedData(CaltanorLicense license, string id, string softwareCode)

        {

            return LocalCacheInterface.GetEncryptedData(license, id, softwareCode);

        }



        /// <summary>

        /// Deletes a locally stored license

        /// </summary>

        /// <param name="license">The license to delete</param>

        /// <param name="softwareCode">

        /// Optional - A specific software code to delete. Empty string indicates

        /// any software code license should be deleted.

        /// </param>

        public void DeleteLocalLicense(CaltanorLicense license, string softwareCode = "")

        {

            LocalCacheInterface.DeleteLicense(license, softwareCode);

        }



        /// <summary>

        /// Deletes all locally cached licenses

        /// </summary>

        public void DeleteAllLocal()

        {

            LocalCacheInterface.DeleteAll();

        }



        /// <inheritdoc />

        public void Dispose()

        {

            // This disposes whichever client is current, since retries may have replaced the one
            // created with the instance.
            _client?.Dispose();

        }



        #region Private

        // ReSharper disable InconsistentNaming
        private ExtendedWebClient _client = new ExtendedWebClient { Timeout = 10000 };
        /// <summary>
        /// Every server call makes at most this many attempts before returning an invalid result.
        /// </summary>
        private const int _serverRetries = 5;
        // ReSharper restore InconsistentNaming
        #endregion

    }

}

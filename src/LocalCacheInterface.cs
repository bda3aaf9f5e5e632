using System;

using System.Collections.Generic;

using System.IO;

using System.Linq;

using RDCryptLib;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <summary>
    /// A file cache of licenses under the user's application-data folder, one encrypted file per
    /// email and software code.
    /// </summary>
    internal static class LocalCacheInterface

    {

        /// <summary>

        /// Gets a license from a local cache based on the email, machine id, and software code

        /// </summary>

        /// <param name="email">The email to search for</param>

        /// <param name="id">The machine Id</param>

        /// <param name="softwareCode">The software code</param>

        /// <returns>The license object or null if one was not found</returns>

        public static CaltanorLicense GetLicense(string email, string id, string softwareCode)

        {

            if (string.IsNullOrEmpty(email)) throw new ArgumentNullException("email");

            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

            if (string.IsNullOrEmpty(softwareCode)) throw new ArgumentNullException("softwareCode");

            // The folder is created on first use, so the file checks below never hit a missing
            // directory.
            if (!Directory.Exists(_saveLocation)) Directory.CreateDirectory(_saveLocation);

            var filename = Path.Combine(_saveLocation, GetFileName(email, softwareCode));

            if (!File.Exists(filename)) return null;

            // The decrypted text must split into six fields whose id and software code match;
            // otherwise the result is null.
            var license = GetLicenseFromValues(RDCrypt.Decrypt(File.ReadAllText(filename), _rdc).Split(new[] { _delimiter }, StringSplitOptions.None), id, softwareCode);

            // The file name already comes from the email, but this also rejects a file whose
            // stored email differs.
            return license?.Email != email ? null : license;

        }



        /// <summary>

        /// Gets a local license from the cache based on the id and software code

        /// </summary>

        /// <param name="id">The machine ID</param>

        /// <param name="softwareCode">The software code</param>

        /// <returns>The license, or null if one was not found</returns>

        public static CaltanorLicense GetLicense(string id, string softwareCode)

        {

            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

            if (string.IsNullOrEmpty(softwareCode)) throw new ArgumentNullException("softwareCode");

            if (!Directory.Exists(_saveLocation)) Directory.CreateDirectory(_saveLocation);

            // Every cached file is scanned, and the first that matches id and software code wins
            // whatever its email. Directory.GetFiles does not guarantee an order.
            foreach (var file in Directory.GetFiles(_saveLocation, "*"+Extension))

            {

                var license = GetLicenseFromValues(RDCrypt.Decrypt(File.ReadAllText(file), _rdc).Split(new[] { _delimiter }, StringSplitOptions.None), id, softwareCode);

                if (license != null) return license;

            }

            return null;

        }



        /// <summary>

        /// Saves a license to our local cache

        /// </summary>

        /// <param name="license">The license to save</param>

        /// <param name="id">The machine id</param>

        /// <param name="softwareCode">The software code</param>

        public static void SaveLicense(CaltanorLicense license, string id, string softwareCode)

        {

            if (license == null) return;

            if (!Directory.Exists(_saveLocation)) Directory.CreateDirectory(_saveLocation);

            var filename = Path.Combine(_saveLocation, GetFileName(license.Email, softwareCode));

            if (File.Exists(filename)) File.Delete(filename);

            File.WriteAllText(filename, GetEncryptedData(license, id, softwareCode));

        }



        /// <summary>

        /// Gets the full "activation string" containing a license and machine id

        /// </summary>

        /// <param name="license">The license to get the activation string for</param>

        /// <param name="id">The machine ID</param>

        /// <param name="softwareCode">The software code</param>

        /// <returns>A blob of encrypted data.</returns>

        public static string GetEncryptedData(CaltanorLicense license, string id, string softwareCode)

        {

            if (license == null) return string.Empty;

            // Field order is email, id, software code, quantity, expiration as a file time, then
            // codes joined by ";" (A and B give "A;B"). GetLicenseFromValues and SaveLicenseData
            // read these positions.
            return RDCrypt.Encrypt(string.Join(_delimiter, license.Email, id, softwareCode, license.Quantity.ToString(),

                license.Expiration.ToFileTime().ToString(), string.Join(";", license.SoftwareCodes)), _rdc);

        }



        /// <summary>

        /// Stores an activation string to the file system

        /// </summary>

        /// <param name="email">The email address</param>

        /// <param name="id">The machine ID</param>

        /// <param name="softwareCode">The software code</param>

        /// <param name="encryptedData">The activation string to store</param>

        public static void SaveLicenseData(string email, string id, string softwareCode, string encryptedData)

        {

            if (string.IsNullOrEmpty(email)) throw new ArgumentNullException("email");

            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

            if (string.IsNullOrEmpty(softwareCode)) throw new ArgumentNullException("softwareCode");

            if (string.IsNullOrEmpty(encryptedData)) throw new ArgumentNullException("encryptedData");

            var vals = RDCrypt.Decrypt(encryptedData, _rdc).Split(new[] { _delimiter }, StringSplitOptions.None);

            // The string must decrypt to exactly six fields naming this email, id and code, so a
            // string issued for a different id or email is rejected.
            if (vals.Length != 6 || vals[0] != email || vals[1] != id || vals[2] != softwareCode)

                throw new Exception("Encrypted data was not valid");

            // The string is stored exactly as pasted, the same encrypted form that SaveLicense
            // writes.
            File.WriteAllText(Path.Combine(_saveLocation, GetFileName(email, softwareCode)), encryptedData);

        }



        /// <summary>

        /// Deletes a locally stored license.

        /// </summary>

        /// <param name="license">The license to delete</param>

        /// <param name="softwareCode">Optional - A specific software code to delete.  Empty is all software codes.</param>

        public static void DeleteLicense(CaltanorLicense license, string softwareCode = "")

        {

            if (license == null) throw new ArgumentNullException("license");

            if (!Directory.Exists(_saveLocation)) Directory.CreateDirectory(_saveLocation);

            // An empty code matches every file for the email, as "<email>_*.le". A given code
            // matches only "<email>_<code>.le".
            var pattern = string.IsNullOrEmpty(softwareCode)

                ? license.Email + "_*" + Extension

                : license.Email + "_" + softwareCode + Extension;

            foreach (var file in Directory.GetFiles(_saveLocation, pattern))

                File.Delete(file);

        }



        /// <summary>

        /// Deletes all locally cached licenses

        /// </summary>

        public static void DeleteAll()

        {

            if (!Directory.Exists(_saveLocation)) Directory.CreateDirectory(_saveLocation);

            // This removes every file in the folder, not only .le files.
            foreach (var file in Directory.GetFiles(_saveLocation))

                File.Delete(file);

        }



        #region Private

        // ReSharper disable InconsistentNaming

        private static readonly string _saveLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"ELC");

        private const string _rdc = "REPLACE_WITH_CACHE_ENCRYPTION_KEY";

        /// <summary>
        /// A field containing this delimiter would shift every later field and fail the six-field
        /// check on read.
        /// </summary>
        private const string _delimiter = "~|~";
        private const string Extension = ".le";
        // ReSharper restore InconsistentNaming

        private static string GetFileName(string email, string softwareCode)
        {
            return email + "_" + softwareCode + Extension;

        }



        private static CaltanorLicense GetLicenseFromValues(IReadOnlyList<string> vals, string id, string softwareCode)
        {
            // Email is not compared here; callers that need it check it afterwards. Fields 3 and 4
            // must parse as numbers, or Parse throws.
            if (vals.Count != 6 || vals[1] != id || vals[2] != softwareCode) return null;

            // FromFileTime returns local time, matching ToFileTime on write, so the expiration
            // round-trips. An empty codes field yields a list holding one empty string.
            return new CaltanorLicense

            {

                Email = vals[0],

                Quantity = int.Parse(vals[3]),

                Expiration = DateTime.FromFileTime(Int64.Parse(vals[4])),

                SoftwareCodes = vals[5].Split(';').ToList()

            };

        }

        #endregion

    }

}

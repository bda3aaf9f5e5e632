// Stand-in for the outside library RDCryptLib, which no package registry serves.
// A small working replacement written from its callers in LocalCacheInterface:
// AES encryption from the framework, the keys derived from the key string,
// the output Base64 text; decryption under another key fails.
using System;

using System.Linq;

using System.Security.Cryptography;

using System.Text;



namespace RDCryptLib

{

    /// <summary>

    /// Encrypts and decrypts text with a key string

    /// </summary>

    public static class RDCrypt

    {

        /// <summary>

        /// Encrypts a text with a key

        /// </summary>

        /// <param name="text">The text to encrypt</param>

        /// <param name="key">The key string</param>

        /// <returns>The encrypted text, Base64 encoded</returns>

        public static string Encrypt(string text, string key)

        {

            using (var aes = CreateAes(key, out var macKey))

            using (var encryptor = aes.CreateEncryptor())

            {

                var plain = Encoding.UTF8.GetBytes(text);

                var data = aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray();

                using (var hmac = new HMACSHA256(macKey))

                    return Convert.ToBase64String(data.Concat(hmac.ComputeHash(data)).ToArray());

            }

        }



        /// <summary>

        /// Decrypts a text that was encrypted with <see cref="Encrypt"/>

        /// </summary>

        /// <param name="text">The encrypted text</param>

        /// <param name="key">The key string</param>

        /// <returns>The original text</returns>

        /// <exception cref="CryptographicException">If the text was not encrypted with this key</exception>

        public static string Decrypt(string text, string key)

        {

            var bytes = Convert.FromBase64String(text);

            using (var aes = CreateAes(key, out var macKey))

            {

                var data = bytes.Take(Math.Max(0, bytes.Length - _macLength)).ToArray();

                using (var hmac = new HMACSHA256(macKey))

                    if (data.Length <= _ivLength || !hmac.ComputeHash(data).SequenceEqual(bytes.Skip(data.Length)))

                        throw new CryptographicException("The data was not encrypted with this key");

                aes.IV = data.Take(_ivLength).ToArray();

                using (var decryptor = aes.CreateDecryptor())

                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, _ivLength, data.Length - _ivLength));

            }

        }



        #region Private

        // ReSharper disable InconsistentNaming

        private const int _ivLength = 16;

        private const int _macLength = 32;

        private static readonly byte[] _salt = Encoding.UTF8.GetBytes("RDCryptLib.RDCrypt");

        // ReSharper restore InconsistentNaming



        private static Aes CreateAes(string key, out byte[] macKey)

        {

            using (var derive = new Rfc2898DeriveBytes(key, _salt, 1000))

            {

                var aes = Aes.Create();

                aes.Key = derive.GetBytes(32);

                aes.GenerateIV();

                macKey = derive.GetBytes(32);

                return aes;

            }

        }

        #endregion

    }

}

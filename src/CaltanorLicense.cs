using System;

using System.Collections.Generic;



using Newtonsoft.Json;



namespace DORRENO.CALTANOR.Common.Licensing

{
    /// <summary>

    /// Contains a user's license information for the license server

    /// </summary>

    public class CaltanorLicense : NotifyBase

    {

        // private data members

        private string _email;

        private int _quantity;

        private DateTime _expiration;

        private List<string> _softwareCodes;

        /// <summary>
        /// Every setter below sets Dirty. LicenseInterface clears it after a server update or
        /// delete returns a parsed response.
        /// </summary>
        private bool _dirty;



        /// <summary>

        /// The email address that the user is licensed to

        /// </summary>

        public string Email

        {

            get { return _email; }

            set

            {

                if (_email == value) return;

                // The email is stored trimmed, so later comparisons and cache file names use the
                // trimmed address.
                _email = value.Trim();

                OnPropertyChanged("Email");

                Dirty = true;

            }

        }



        /// <summary>

        /// The number of seats the user is licensed for

        /// </summary>

        public int Quantity

        {

            get { return _quantity; }

            set

            {

                if (_quantity == value) return;

                _quantity = value;

                OnPropertyChanged("Quantity");

                Dirty = true;

            }

        }



        /// <summary>

        /// The expiration date of the license

        /// </summary>

        public DateTime Expiration

        {

            get { return _expiration; }

            set

            {

                if (_expiration == value) return;

                _expiration = value;

                OnPropertyChanged("Expiration");

                Dirty = true;

            }

        }



        /// <summary>

        /// The software codes that the user is licensed to

        /// </summary>

        public List<string> SoftwareCodes

        {

            get { return _softwareCodes; }

            set

            {

                // This is a reference comparison. Editing the existing list in place raises no
                // change and does not mark the license dirty; assign a new list for that.
                if (_softwareCodes == value) return;

                _softwareCodes = value;

                OnPropertyChanged("SoftwareCodes");

                Dirty = true;

            }

        }

        /// <summary>
        /// If this license needs to be updated on the server
        /// </summary>

        public bool Dirty

        {

            get { return _dirty; }

            set

            {

                // Dirty is a public property, so Json.NET includes it in the JSON that update and
                // delete send.
                if (_dirty == value) return;

                _dirty = value;

                OnPropertyChanged("Dirty");

            }

        }



    }

}

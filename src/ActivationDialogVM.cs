using System;

using System.Linq;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <inheritdoc />

    /// <summary>

    /// A view model used to drive a registration/license activation dialog for our software

    /// </summary>

    internal class ActivationDialogVM : NotifyBase

    {

        #region Private

        private string _softwareName;

        private string _productImage;

        private string _email;

        private string _activationString;

        private bool _showManualActivation;

        private string _id;

        private string _feedback;

        private readonly LicenseInterface _interface;

        private string _softwareCode;

        private bool _hasActivated;

        private string _softwareVersion;

        private string _parentSoftwareVersion;

        #endregion

        #region Public

        /// <summary>

        /// Gets or sets the name of the software (to be shown on the activation screen)

        /// </summary>

        public string SoftwareName

        {

            get { return _softwareName; }

            set

            {

                // Each setter returns early on an equal value, so bindings get no change
                // notification when nothing changed.
                if (_softwareName == value) return;

                _softwareName = value;

                OnPropertyChanged("SoftwareName");

            }

        }



        /// <summary>

        /// Gets or sets the code of the software being activated

        /// </summary>

        public string SoftwareCode

        {

            get { return _softwareCode; }

            set

            {

                if (_softwareCode == value) return;

                _softwareCode = value;

                OnPropertyChanged("SoftwareCode");

            }

        }



        /// <summary>

        /// Gets or sets an image of the software (to be shown in the corder of the activation screen)

        /// </summary>

        public string ProductImage

        {

            get { return _productImage; }

            set

            {

                if (_productImage == value) return;

                _productImage = value;

                OnPropertyChanged("ProductImage");

            }

        }



        /// <summary>

        /// Gets or sets a value indicating the current software version.  This is used to ensure

        /// that the correct software code is being activated (some software codes represent

        /// specific versions).

        /// </summary>

        /// <remarks>

        /// The software version should be in major.minor.build format and has a policy of:

        /// - build should be updated whenever a new version is released to the public.

        ///   New builds do not need to be requested.

        /// - minor should be updated whenever a backwards compatible version is released

        ///   that might need new features/functionality (such as new panels).  Should be

        ///   treated like a new request for that software code.

        /// - major should be updated whever the software is incompatible with a previous

        ///   version, such as a restructure.  Treated as a new request.

        /// </remarks>

        public string SoftwareVersion

        {

            get { return _softwareVersion; }

            set

            {

                if (_softwareVersion == value) return;

                _softwareVersion = value;

                OnPropertyChanged("SoftwareVersion");

            }

        }



        /// <summary>

        /// Gets or sets a value indicating the current PARENT software version.  This is used to ensure

        /// that the correct software code is being activated (some software codes represent

        /// specific versions meant to be used with if called from a specific version of a parent program

        /// </summary>

        /// <remarks>

        /// The software version should be in major.minor.build format and has a policy of:

        /// - build should be updated whenever a new version is released to the public.

        ///   New builds do not need to be requested.

        /// - minor should be updated whenever a backwards compatible version is released

        ///   that might need new features/functionality (such as new panels).  Should be

        ///   treated like a new request for that software code.

        /// - major should be updated whever the software is incompatible with a previous

        ///   version, such as a restructure.  Treated as a new request.

        /// </remarks>

        public string ParentSoftwareVersion

        {

            get { return _parentSoftwareVersion; }

            set

            {

                if (_parentSoftwareVersion == value) return;

                _parentSoftwareVersion = value;

                OnPropertyChanged("ParentSoftwareVersion");

            }

        }



        /// <summary>

        /// Gets or sets the email

        /// </summary>

        public string Email

        {

            get { return _email; }

            set

            {

                if (_email == value) return;

                // The value is stored trimmed. If " x " is assigned while "x" is held, "x" is
                // stored again but a change is still raised, because the check above compares the
                // untrimmed value.
                _email = value.Trim();

                OnPropertyChanged("Email");

            }

        }



        /// <summary>

        /// Gets or sets the unique identifier for the machine

        /// </summary>

        public string Id

        {

            get { return _id; }

            set

            {

                if (_id == value) return;

                _id = value;

                OnPropertyChanged("Id");

            }

        }



        /// <summary>

        /// Gets or sets the activation string provided with offline activation

        /// </summary>

        public string ActivationString

        {

            get { return _activationString; }

            set

            {

                if (_activationString == value) return;

                _activationString = value;

                OnPropertyChanged("ActivationString");

            }

        }



        /// <summary>

        /// Gets or sets a value indicating if the ui is showing the online or local

        /// activation text fields

        /// </summary>

        public bool ShowManualActivation

        {

            get { return _showManualActivation; }

            set

            {

                if (_showManualActivation == value) return;

                _showManualActivation = value;

                OnPropertyChanged("ShowManualActivation");

                // ActivationToggleText is derived from this flag, so its change is raised here
                // too. Otherwise the toggle link would keep its old text.
                OnPropertyChanged("ActivationToggleText");

            }

        }



        /// <summary>

        /// Gets the currently applicable text for toggling the manual activation display

        /// </summary>

        public string ActivationToggleText => ShowManualActivation ? "Activate Online" : "Enter Activation String";



        /// <summary>

        /// Gets the currently applicable string to show in the activate button

        /// </summary>

        public string ButtonText => !HasActivated ? "Activate" : "Close";



        /// <summary>

        /// Gets or sets user feedback during the activation process (such as an error)

        /// </summary>

        public string Feedback

        {

            get { return _feedback; }

            set

            {

                if (_feedback == value) return;

                _feedback = value;

                OnPropertyChanged("Feedback");

            }

        }



        /// <summary>

        /// Gets or sets a value indicating if the software has been activated

        /// (indicating we should close the window)

        /// </summary>

        public bool HasActivated

        {

            get { return _hasActivated; }

            set

            {

                if (_hasActivated == value) return;

                _hasActivated = value;

                OnPropertyChanged("HasActivated");

                // ButtonText depends on HasActivated, so both are raised. Otherwise the button
                // would keep showing Activate after success.
                OnPropertyChanged("ButtonText");

            }

        }



        /// <summary>

        /// Gets the license object after it has been activated

        /// </summary>

        public CaltanorLicense License { get; private set; }

        #endregion

        #region CTOR

        /// <summary>

        /// Allows a user to instantiate this class with a specific license interface

        /// </summary>

        /// <param name="licInterface">The license interface to use</param>

        public ActivationDialogVM(LicenseInterface licInterface)

        {

            // The interface is used only on the online path. Manual activation goes straight to
            // the local cache.
            _interface = licInterface;

        }

        #endregion

        /// <summary>

        /// Attempts to activate the software

        /// </summary>

        public void Activate()

        {

            // Manual path: the pasted activation string is checked against email, id and software
            // code before it is written to disk.
            if (ShowManualActivation)

            {

                try

                {

                    // This throws if a field is empty or the decrypted string does not match. A
                    // null field throws on Trim. Both land in the catch and become feedback, so
                    // the dialog stays open.
                    LocalCacheInterface.SaveLicenseData(Email.Trim(), Id.Trim(), SoftwareCode.Trim(), ActivationString.Trim());

                    Feedback = "Congratulations!  Your license was successfully activated.";

                    // From here the button reads Close, and the window closes on the next press.
                    HasActivated = true;

                    // The license is read back from the file just written, so License holds
                    // exactly what was stored.
                    License = LocalCacheInterface.GetLicense(Email.Trim(), Id.Trim(), SoftwareCode.Trim());

                }

                catch (Exception ex)

                {

                    Feedback = "There was en error storing the license: " + ex.Message;

                }

                return;

            }

            // Only the email is trimmed here; id and software code are passed as set. An empty
            // email, id or code makes the interface throw ArgumentNullException.
            var result = _interface.ActivateLicenseOnline(Email.Trim(), Id, SoftwareCode, SoftwareVersion, ParentSoftwareVersion);

            if (result.IsValid)

            {

                // A valid result is expected to carry at least one license, since First() throws
                // on an empty list. The cache is written before the dialog state changes.
                LocalCacheInterface.SaveLicense(result.Licenses.First(), Id, SoftwareCode);

                Feedback = "Congratulations!  Your license was successfully activated.";

                HasActivated = true;

                License = result.Licenses.FirstOrDefault();

                return;

            }

            // On failure, including exhausted server retries, the message is shown and
            // HasActivated stays false so the user can try again.
            Feedback = result.ValidationMessage;

        }

    }

}

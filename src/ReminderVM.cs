namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <inheritdoc />

    /// <summary>

    /// A view model used to drive the license expiration reminder dialog

    /// </summary>

    internal class ReminderVM : NotifyBase

    {

        #region Private



        private string _softwareName;

        private string _productImage;


        /// <summary>
        /// Whole days left, rounded up by the caller. It is zero when the expiration is exactly
        /// midnight today.
        /// </summary>
        private int _remainingDays;



        #endregion

        #region Public



        /// <summary>

        /// Gets or sets the license time remaining days.

        /// </summary>

        public int RemainingDays

        {

            get { return _remainingDays; }

            set

            {

                if (_remainingDays == value) return;

                _remainingDays = value;

                // ReminderText depends on this value but gets no change notification. Values
                // should be set before binding, as the object initializer in CheckLicenseValidity
                // does.
                OnPropertyChanged("RemainingDays");

            }

        }



        /// <summary>

        /// Gets or sets the name of the software (to be shown on the reminder screen)

        /// </summary>

        public string SoftwareName

        {

            get { return _softwareName; }

            set

            {

                if (_softwareName == value) return;

                _softwareName = value;

                OnPropertyChanged("SoftwareName");

            }

        }



        /// <summary>

        /// Gets or sets an image of the software (to be shown in the corder of the reminder screen)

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

        /// Gets the reminder text shown in the window.

        /// </summary>

        public string ReminderText => 

		    "Reminder: You have "+RemainingDays+" left to use " + SoftwareName + ".  Email us at ";



        #endregion

    }

}

using System.ComponentModel;

using System.Runtime.CompilerServices;

using DORRENO.CALTANOR.Common.Licensing.Annotations;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <summary>

    /// Provides the skeleton of an INotifyPropertyChanged implementation for convience

    /// </summary>

    public class NotifyBase : INotifyPropertyChanged

    {

        /// <summary>

        /// Triggers when a property of this class changes

        /// </summary>

        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>

        /// Triggers the property changed event

        /// </summary>

        /// <param name="propertyName">The name of the property that changed.  Can be blank.</param>

        [NotifyPropertyChangedInvocator]

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)

        {

            // No event is raised when no handler is attached. When the name is omitted,
            // CallerMemberName fills it in, and a null or empty name means all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }

    }

}

/*
 * Code-behind for the registration window that drives an ActivationDialogVM. One routed command on
 * the activate button calls the view model's Activate, and once HasActivated is true it closes the
 * dialog with a true result. The button's availability is recomputed from the email, the
 * manual-activation toggle and the activation string. Hyperlinks compose an offline request email,
 * toggle manual entry or cancel.
 */
using System.Diagnostics;

using System.Windows;

using System.Windows.Input;

using System.Windows.Navigation;



namespace DORRENO.CALTANOR.Common.Licensing

{

    /// <summary>

    /// A window used to register with our server and activate a license

    /// </summary>

    internal partial class Wnd_Register

    {

        private readonly ActivationDialogVM _vm;

        private readonly RoutedCommand cmdActivate = new RoutedCommand();



        public Wnd_Register(ActivationDialogVM vm)

        {

            InitializeComponent();

            // Pairs the command with its execute and availability handlers, so WPF enables
            // btn_Activate from avail_Activate's answer.
            var activateBinding = new CommandBinding(cmdActivate, exec_Activate, avail_Activate);

            CommandBindings.Add(activateBinding);

            btn_Activate.Command = cmdActivate;

            _vm = vm;

            DataContext = _vm;

        }



        private void exec_Activate(object sender, ExecutedRoutedEventArgs e)

        {

            // After a successful activation the same button acts as Close: setting DialogResult on
            // a window shown with ShowDialog closes it.
            if (_vm.HasActivated)

            {

                DialogResult = true;

                return;

            }

            _vm.Activate();

        }



        private void avail_Activate(object sender, CanExecuteRoutedEventArgs e)

        {

            // Enabled after activation, or when an email is present and, in manual mode, an
            // activation string too; for example, an email with manual mode and an empty string
            // gives false.
            e.CanExecute = _vm != null && (_vm.HasActivated || (!string.IsNullOrEmpty(_vm.Email) && !(_vm.ShowManualActivation && string.IsNullOrEmpty(_vm.ActivationString))));

            e.Handled = true;

        }



        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)

        {

            switch (e.Uri.ToString())

            {

                case "offline":

                    if (string.IsNullOrEmpty(_vm.Email))

                    {

                        MessageBox.Show("Please enter an email to request activation", "Email Missing", MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;

                    }

                    var subject = "License Key Request - " + _vm.SoftwareName;

                    // %0D%0A is a percent-encoded line break, so each field lands on its own line
                    // in the mail body.
                    var body = "I would like to request an offline activation string for the following license:%0D%0A%0D%0A"+
                        "Email:   " + _vm.Email + "%0D%0A" +
                        "Id:    " + _vm.Id + "%0D%0A" +
                        "Software Code:    " + _vm.SoftwareCode + "%0D%0A" +
                        "Version:    " + _vm.SoftwareVersion + "%0D%0A" +
                        "Parent Version:    " + _vm.ParentSoftwareVersion;
                    Process.Start("mailto:support@licensing.example?subject="+subject+"&body="+body);
                    break;

                case "showActivation":

                    _vm.ShowManualActivation = !_vm.ShowManualActivation;

                    break;

                case "cancel":

                    Close();

                    break;

            }

        }



        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)

        {

            // Enter triggers activation only while the button is enabled, reusing the command
            // handler with null arguments that it never reads.
            if (e.Key == Key.Return && btn_Activate.IsEnabled) exec_Activate(null, null);

        }



        private void Window_ContentRendered(object sender, System.EventArgs e)

        {

            // Puts the caret in the email box once the window first renders.
            Keyboard.Focus(tb_Email);

        }

    }

}

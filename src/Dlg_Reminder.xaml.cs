/*
 * Code-behind for the reminder window: the constructor binds the given ReminderVM as data context,
 * the hyperlink handler launches the link's URI, and the OK button closes the window.
 */
using System;



using System.Windows;



namespace DORRENO.CALTANOR.Common.Licensing

{
    /// <summary>

    /// A small dialog to display information about remaining days in trial period

    /// </summary>

    public partial class Dlg_Reminder : Window

    {

        internal Dlg_Reminder(ReminderVM vm)

        {

            InitializeComponent();

            DataContext = vm;

        }



        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)

        {

            // Launch failures are shown in a message box instead of escaping the event handler.
            try

            {

                System.Diagnostics.Process.Start(e.Uri.ToString());

            }

            catch (Exception ex)

            {

                MessageBox.Show("Error starting link: " + ex.Message);

            }

        }



        private void btn_Ok_Click(object sender, RoutedEventArgs e)

        {

            Close();

        }

    }

}

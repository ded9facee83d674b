/*
 * Copies the shared Settings instance into the dialog's controls when it is built. On Save it
 * checks the port, writes the controls back to that same instance and saves it, so the rest of the
 * utility sees the new values at once.
 */
using System.Windows;
using LicenseManagementUtility.Models;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Edits the utility's settings. Save writes them to the settings file and ends the dialog with
    /// true; Cancel changes nothing.
    /// </summary>
    public partial class SettingsView : Window
    {
        public SettingsView()
        {
            InitializeComponent();
            var settings = Settings.Instance;
            useActivationServer.IsChecked = settings.UseActivationServer;
            useNetworkLicenses.IsChecked = settings.UseNetworkLicenses;
            networkLicenseServerAddress.Text = settings.NetworkLicenseServerAddress;
            networkLicenseBorrowPort.Text = settings.NetworkLicenseBorrowPort.ToString();
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // A port that is not a whole number stops the save before any setting is touched, and
            // the dialog stays open for correction.
            if (!int.TryParse(networkLicenseBorrowPort.Text, out int port))
            {
                MessageBox.Show(this, "The port must be a number.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var settings = Settings.Instance;
            // IsChecked is a nullable bool, so the comparison turns an unset box into false.
            settings.UseActivationServer = useActivationServer.IsChecked == true;
            settings.UseNetworkLicenses = useNetworkLicenses.IsChecked == true;
            settings.NetworkLicenseServerAddress = networkLicenseServerAddress.Text.Trim();
            settings.NetworkLicenseBorrowPort = port;
            settings.Save();
            // Setting DialogResult closes a dialog opened with ShowDialog and hands true back to
            // the caller.
            DialogResult = true;
        }
    }
}

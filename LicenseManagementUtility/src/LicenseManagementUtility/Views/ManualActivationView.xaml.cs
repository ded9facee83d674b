using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Manual activation without a connection to the activation server: generates the request file
    /// and processes the response file through the view model.
    /// </summary>
    public partial class ManualActivationView : Window
    {
        public ManualActivationView()
        {
            InitializeComponent();
        }
    }
}

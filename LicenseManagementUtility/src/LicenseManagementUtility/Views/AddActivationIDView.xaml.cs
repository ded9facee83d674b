using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Asks for an activation ID to add to the stand-alone list (Add button or Enter).
    /// </summary>
    public partial class AddActivationIDView : Window
    {
        public AddActivationIDView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Cleans expired licenses and repairs disabled ones through the view model.
    /// </summary>
    public partial class LicenseRepairToolsView : Window
    {
        public LicenseRepairToolsView()
        {
            InitializeComponent();
        }
    }
}

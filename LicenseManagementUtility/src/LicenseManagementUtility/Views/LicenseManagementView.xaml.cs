using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// The main window: the stand-alone, upgradeable and network license lists with the actions on
    /// them. Its data context is the LicenseActionVM that App creates.
    /// </summary>
    public partial class LicenseManagementView : Window
    {
        public LicenseManagementView()
        {
            InitializeComponent();
        }
    }
}

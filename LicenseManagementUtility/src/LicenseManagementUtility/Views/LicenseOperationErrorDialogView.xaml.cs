using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Shows why a license operation failed, with the report commands.
    /// </summary>
    public partial class LicenseOperationErrorDialogView : Window
    {
        public LicenseOperationErrorDialogView()
        {
            InitializeComponent();
        }
    }
}

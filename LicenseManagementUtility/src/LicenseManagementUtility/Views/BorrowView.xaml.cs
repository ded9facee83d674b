using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Chooses the return date of the selected network license and borrows it.
    /// </summary>
    public partial class BorrowView : Window
    {
        public BorrowView()
        {
            InitializeComponent();
        }
    }
}

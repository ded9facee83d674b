using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Lists one license's details, name and value a line; ViewUtils.PopulateDetailsView fills it.
    /// </summary>
    public partial class DetailsView : Window
    {
        public DetailsView()
        {
            InitializeComponent();
        }
    }
}

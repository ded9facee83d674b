/*
 * Hands the dialog's OK and Cancel clicks to Accept or Cancel of its DataContext, which must be a
 * DistributionBoxVM or the cast throws.
 */
using MagiCloud.Connect.Common.ViewModels;
using System.Windows;

namespace MagiCloud.Connect.Common.Views
{
	public partial class DistributionBoxInsertView : Window
	{
		public DistributionBoxInsertView()
		{
			InitializeComponent();
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			((DistributionBoxVM)DataContext).Accept();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			((DistributionBoxVM)DataContext).Cancel();
		}
	}
}

/*
 * Shows the main window before the FlexNet libraries are initialized, so an initialization failure
 * is logged and reported over a visible window; the product lists are filled either way, and on
 * exit the view model frees the libraries.
 */
using System;
using System.Windows;
using LicenseManagementUtility.Utils;
using LicenseManagementUtility.ViewModels;
using LicenseManagementUtility.Views;

namespace LicenseManagementUtility
{
    /// <summary>
    /// The utility's start: the main window with LicenseActionVM as its data context, the FlexNet
    /// libraries initialized, the license lists filled; on exit the libraries are freed.
    /// </summary>
    public partial class App : Application
    {
        private LicenseActionVM viewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var view = new LicenseManagementView();
            MainWindow = view;
            viewModel = new LicenseActionVM(view);
            view.DataContext = viewModel;
            // Each label shows only while its feature is off; Hidden keeps the label's layout
            // space when the flag is true.
            view.networkLicensesOffLabel.Visibility = viewModel.EnableNetworkLicenses ? Visibility.Hidden : Visibility.Visible;
            view.noActivationServerLabel.Visibility = viewModel.UseActivationServer ? Visibility.Hidden : Visibility.Visible;
            view.Show();
            try
            {
                FlexnetUtility.Instance.InitializeFlexnetLibraries();
            }
            catch (Exception ex)
            {
                LMULog.LMULogger.Error(ex.Message);
                viewModel.ShowLMUErrorWindow(ex.Message, null, view, true);
            }

            // Runs even after an initialization failure, because the catch does not return.
            viewModel.InitProductLists(false);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // viewModel is still null if OnStartup threw before assigning it, hence the
            // null-conditional call.
            viewModel?.DisposeFlexnetLibraries();
            base.OnExit(e);
        }
    }
}

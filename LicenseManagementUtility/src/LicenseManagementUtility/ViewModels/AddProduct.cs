using System;
using System.Windows.Input;

namespace LicenseManagementUtility.ViewModels
{
    /// <summary>
    /// Adds the activation ID typed in the add-activation-ID window when Enter is pressed: it runs
    /// the view model's AddActivationID with the window as its parameter.
    /// </summary>
    public class AddProduct : ICommand
    {
        public LicenseActionVM ViewModel { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return ViewModel != null;
        }

        public void Execute(object parameter)
        {
            ViewModel.AddActivationID.Execute(parameter);
        }
    }
}

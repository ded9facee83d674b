using System;
using System.Windows.Input;

namespace CheckForUpdates.ViewModels
{
    /// <summary>
    /// A command that runs an action with the command parameter (for example the window that
    /// hosts the button). It can always execute; the windows enable their buttons by binding.
    /// </summary>
    public class CRelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public CRelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

using System.ComponentModel;

namespace CheckForUpdates.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings of the windows.
    /// </summary>
    public abstract class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows;

namespace LicenseManagementUtility.Views
{
    /// <summary>
    /// Shows the progress text of the running license operation. The view model creates it once
    /// and reuses it, so closing only hides it; Cancel (button or close) raises the Cancel event.
    /// </summary>
    public partial class ActivationProgressView : Window
    {
        public event EventHandler Cancel;

        public ActivationProgressView()
        {
            InitializeComponent();
        }

        public string ProgressLabel
        {
            get => progressText.Text;
            set => progressText.Text = value;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Cancel?.Invoke(this, EventArgs.Empty);
            Visibility = Visibility.Hidden;
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using log4net;
using log4net.Appender;
using LicenseManagementUtility.Models;

namespace LicenseManagementUtility.ViewModels
{
    /// <summary>
    /// The view model's other half: its message window, the technical report and the cursor that
    /// follows the wait cursor.
    /// </summary>
    public partial class LicenseActionVM
    {
        /// <summary>No override: the windows' own cursors.</summary>
        public Cursor DefaultCursor => null;

        /// <summary>
        /// Shows a message over the owner window; an empty title gives the utility's name.
        /// </summary>
        public void ShowLMUErrorWindow(string message, string title, Window owner, bool isError)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = Properties.Resources.BelviLixLicenseManagementUtility;
            }

            var image = isError ? MessageBoxImage.Error : MessageBoxImage.Information;
            if (owner == null)
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, image);
            }
            else
            {
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, image);
            }
        }

        /// <summary>
        /// The technical report that is saved and mailed: the utility's version, its settings, the
        /// licenses listed and the content of the log files that log4net writes.
        /// </summary>
        public string MakeErrorReport()
        {
            var report = new StringBuilder();
            var settings = Settings.Instance;
            report.AppendLine("License Management Utility " + Assembly.GetExecutingAssembly().GetName().Version + ", " + DateTime.Now);
            report.AppendLine("Settings:");
            report.AppendLine("  Use activation server: " + settings.UseActivationServer);
            report.AppendLine("  Connection to activation server works: " + settings.ConnectionToActivationServerWorks);
            report.AppendLine("  Default activation server: " + settings.DefaultActivationServer?.ActivationServerUrl);
            report.AppendLine("  Use network licenses: " + settings.UseNetworkLicenses);
            report.AppendLine("  Network license servers: " + settings.NetworkLicenseServerAddress + ", product-data port " + settings.NetworkLicenseBorrowPort);
            report.AppendLine("Licenses:");
            foreach (var p in StandAloneProducts)
            {
                report.AppendLine($"  Stand-alone: {p.Name}, {p.ActivationID}, {p.State}, {p.Expiration}, {p.ActivationServer?.ActivationServerUrl}");
            }

            foreach (var p in NetworkProducts)
            {
                report.AppendLine($"  Network: {p.Name}, {p.ActivationID}, {p.State}, {p.ServerName}, {p.ReturnDate.ToShortDateString()}");
            }

            foreach (var appender in LogManager.GetRepository(typeof(LicenseActionVM).Assembly).GetAppenders().OfType<FileAppender>())
            {
                report.AppendLine("Log " + appender.File + ":");
                try
                {
                    using (var stream = new FileStream(appender.File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var reader = new StreamReader(stream))
                    {
                        report.AppendLine(reader.ReadToEnd());
                    }
                }
                catch (Exception e)
                {
                    report.AppendLine(e.Message);
                }
            }

            return report.ToString();
        }
    }
}

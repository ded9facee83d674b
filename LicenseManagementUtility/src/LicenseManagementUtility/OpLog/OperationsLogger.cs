using System;
using System.Globalization;
using System.IO;

namespace LicenseManagementUtility.OpLog
{
    /// <summary>
    /// Keeps one line per licence operation (time, operation, activation ID, product name) in
    /// Operations.log in the utility's application-data folder.
    /// </summary>
    public static class OperationsLogger
    {
        public static string LogFile => Path.Combine(Models.Settings.Folder, "Operations.log");

        public static void WriteLog(string operation, string activationId, string productName)
        {
            Directory.CreateDirectory(Models.Settings.Folder);
            File.AppendAllText(LogFile, string.Join(";", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                operation, activationId, productName) + Environment.NewLine);
        }
    }
}

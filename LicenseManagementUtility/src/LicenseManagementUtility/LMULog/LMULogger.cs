/*
 * Sets up log4net once, through a static field initializer that runs before the class is first
 * used, then forwards four log levels to that logger. When the assembly's repository is still
 * unconfigured, it creates the settings folder and attaches an appending file appender. Each line
 * the appender writes holds the date, the level and the message.
 */
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace LicenseManagementUtility.LMULog
{
    /// <summary>
    /// The utility's log, through log4net. Unless the program configures log4net itself, it
    /// writes to LicenseManagementUtility.log in the utility's application-data folder.
    /// </summary>
    public static class LMULogger
    {
        private static readonly ILog log = CreateLog();

        private static ILog CreateLog()
        {
            var repository = (Hierarchy)LogManager.GetRepository(typeof(LMULogger).Assembly);
            // An existing configuration is left as it is, and then no file appender is added.
            if (!repository.Configured)
            {
                // The folder must exist before the appender opens its file.
                Directory.CreateDirectory(Models.Settings.Folder);
                var layout = new PatternLayout("%date %-5level %message%newline");
                // Layouts and appenders take effect only after ActivateOptions.
                layout.ActivateOptions();
                var appender = new FileAppender
                {
                    File = Path.Combine(Models.Settings.Folder, "LicenseManagementUtility.log"),
                    AppendToFile = true,
                    Layout = layout,
                };
                appender.ActivateOptions();
                // This attaches the appender to the root logger of this assembly's repository, so
                // the logger below writes to it.
                BasicConfigurator.Configure(repository, appender);
            }
            return LogManager.GetLogger(typeof(LMULogger));
        }

        public static void Debug(string message) => log.Debug(message);

        public static void Info(string message) => log.Info(message);

        public static void Warn(string message) => log.Warn(message);

        public static void Error(string message) => log.Error(message);
    }
}

/*
 * Builds an NLog configuration with one file target that receives every level from Trace to Fatal.
 * A null or empty location or file name falls back to the defaults. At the default location, the
 * previous log is archived on startup; at a custom location, it is deleted on startup instead. The
 * executing assembly is registered so that layouts can use this assembly's renderers.
 */
using System.IO;
using System.Reflection;
using CydaZo.Configuration;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace CydaZo.Logging
{
    internal static class NLogSetup
    {
        public static LoggingConfiguration CreateLoggingConfiguration(LogSettings logSettings)
        {
            var logLocation = string.IsNullOrEmpty(logSettings.LogLocation) ? LogSettings.DefaultLogLocation : logSettings.LogLocation;
            var logName = string.IsNullOrEmpty(logSettings.LogFilename) ? LogSettings.DefaultLogName : logSettings.LogFilename;

            LogManager.Setup().SetupExtensions(s => s
                .RegisterAssembly(Assembly.GetExecutingAssembly()));

            var target = new FileTarget("logfile")
            {
                FileName = Path.Combine(logLocation, logName),
                DeleteOldFileOnStartup = !logSettings.DefaultLocation,
                Layout = "${longdate:universalTime=true} UTC ${level}: ${message}${cytador-exception}${exception}",
            };

            if (logSettings.DefaultLocation)
            {
                ConfigureArchiving(target);
            }
            
            var configuration = new LoggingConfiguration();
            // Apply config           
            configuration.AddRule(LogLevel.Trace, LogLevel.Fatal, target);
            return configuration;
        }
        
        private static void ConfigureArchiving(FileTarget target)
        {
            target.ArchiveOldFileOnStartup = true;
            // Archives always go under the default log location, in an "archive" subfolder.
            target.ArchiveFileName = Path.Combine(LogSettings.DefaultLogLocation, "archive", "logfile_{#}.txt");
            // Each archive name gets the archive time down to the minute plus a sequence number.
            target.ArchiveSuffixFormat = ".{1:yyyy-MM-dd HH-mm}.{0:0}";
            // Once there are more than 100 archives, NLog removes the oldest ones.
            target.MaxArchiveFiles = 100;
        }
    }
}

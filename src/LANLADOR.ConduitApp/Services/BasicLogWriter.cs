using System.IO;
using System.Threading.Tasks;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Models;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xamarin.Forms;
using ConduitApp;

namespace LANLADOR.ConduitApp.Services
{
    public class BasicLogWriter : ILogWriter
    {
        private const string LogFolderName = "Logs";
        private readonly NLog.Logger Logger;
        private readonly NLog.LogLevel NLogLevel;
        private readonly NLog.Targets.FileTarget Target;
        /// <summary>
        /// Built during field initialisation, before the constructor body runs, so
        /// App.FileSaveInterface must already be set.
        /// </summary>
        public string LogFileName = Path.Combine(App.FileSaveInterface.DefaultSaveLocation, LogFolderName, "FlexApp.Log");

        /// <summary>
        /// Files roll over above 2,048,000 bytes, and at most five archives are kept.
        /// </summary>
        private const int MaxLogSize = 2048000;
        private const int MaxNumberOfLogs = 5;
        /// <summary>
        /// Creates a new instance of the <see cref="BasicLogWriter"/> class
        /// </summary>
        public BasicLogWriter()
        {
            // The folder must exist before the file target opens the log.
            if (!Directory.Exists(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, LogFolderName)))
                Directory.CreateDirectory(Path.Combine(App.FileSaveInterface.DefaultSaveLocation, LogFolderName));
            // The stored setting is a log level ordinal. NLog accepts 0 through 6, Trace through
            // Off, and throws for any other value.
            NLogLevel = NLog.LogLevel.FromOrdinal(App.AppSettings.LogLevelCurrent);

            // Each app start archives the previous file. The file stays open for a single writer
            // in this process.
            Target = new NLog.Targets.FileTarget()
            {
                ConcurrentWrites = false,
                KeepFileOpen = true,
                FileName = LogFileName,
                ArchiveOldFileOnStartup = true,
                ArchiveAboveSize = MaxLogSize,
                ArchiveNumbering = ArchiveNumberingMode.DateAndSequence,
                MaxArchiveFiles = MaxNumberOfLogs

            };
            NLog.Config.LoggingConfiguration conf = new NLog.Config.LoggingConfiguration();

            conf.AddTarget("file", Target); // Add target file to this configuration
            conf.LoggingRules.Add(new LoggingRule("*", NLogLevel, Target)); // Add rule to log all events
            // Replaces the whole global NLog configuration, so any earlier targets and rules are
            // dropped.
            LogManager.Configuration = conf; // Enable this configuration
            LogManager.ReconfigExistingLoggers();
            this.Logger = LogManager.GetLogger(LogFileName);

            Logger.Debug("Logger Initialized");
        }

        /// <summary>
        /// Method to log a debug message
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public async Task Debug(object log)
        {
            // The argument must be a LogMessage. Anything else throws InvalidCastException inside
            // the task, which surfaces at the await.
            await Task.Run(() =>
            {
                Logger.Debug(((LogMessage)log).Message);
            });
        }

        /// <summary>
        /// Method to log an error
        /// </summary>
        /// <param name="log">The log.</param>
        /// <returns></returns>
        public async Task Error(object log)
        {
            await Task.Run(() =>
            {
                Logger.Error(((LogMessage)log).Message);
            });
        }


        /// <summary>
        /// Method to log an exception
        /// </summary>
        /// <param name="log">Log to use with additional information</param>
        /// <param name="exception">The exception object.</param>
        public async Task Exception(object log, System.Exception exception)
        {
            await Task.Run(() =>
            {
                Logger.Error(exception, ((LogMessage)log).Message);
            });
        }

        /// <summary>
        /// Method to log an informational message
        /// </summary>
        /// <param name="log">The log.</param>
        /// <returns>Task.</returns>
        public async Task Information(object log)
        {
            await Task.Run(() =>
            {
                Logger.Info(((LogMessage)log).Message);
            });
        }

        /// <summary>
        /// Method to log a warning
        /// </summary>
        /// <param name="log">The log.</param>
        /// <returns>Task.</returns>
        public async Task Warning(object log)
        {
            await Task.Run(() =>
            {
                Logger.Warn(((LogMessage)log).Message);
            });
        }
    }
}

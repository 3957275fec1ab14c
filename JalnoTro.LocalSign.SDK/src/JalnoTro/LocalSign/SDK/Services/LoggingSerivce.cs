/*
 * Sets up log4net in code rather than from a config file. The static constructor assigns
 * LogFileLocation, and its setter builds a file appender and makes it the root logger's only
 * appender. Info, Warn and Error then write through one shared ILog, so a later change of location
 * redirects every caller at once.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace JalnoTro.LocalSign.SDK.Services
{
    /// <summary>
    /// Writes LocalSign's log to the file at LogFileLocation through log4net.
    /// </summary>
    public static class LoggingSerivce
    {
        private static readonly object _lock = new object();
        private static string _logFileLocation;

        public static ILog Log { get; } = LogManager.GetLogger(typeof(LoggingSerivce));

        static LoggingSerivce()
        {
            LogFileLocation = Utils.AppDataDir + "logs/localsign.log";
        }

        /// <summary>Setting it sends every later line to that file.</summary>
        public static string LogFileLocation
        {
            get { return _logFileLocation; }
            set
            {
                // The lock keeps concurrent setters from interleaving the remove and add below, so
                // each set leaves the root with exactly one appender.
                lock (_lock)
                {
                    _logFileLocation = value;

                    // MinimalLock opens the file only for each write, so other processes can read
                    // it between entries; AppendToFile keeps earlier runs' lines.
                    var appender = new FileAppender
                    {
                        File = value,
                        AppendToFile = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception")
                    };
                    // The appender's settings take effect only after ActivateOptions, which opens
                    // the target file.
                    appender.ActivateOptions();

                    var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggingSerivce).Assembly);
                    // Without this, each set would add another appender and lines would still
                    // reach every earlier file.
                    hierarchy.Root.RemoveAllAppenders();
                    hierarchy.Root.AddAppender(appender);
                    // Level All passes every message; Configured marks the repository as set up,
                    // so log4net treats it as configured.
                    hierarchy.Root.Level = log4net.Core.Level.All;
                    hierarchy.Configured = true;
                }
            }
        }

        public static void Info(string msg)
        {
            Log.Info(msg);
        }

        public static void Warn(string msg, Exception ex = null)
        {
            Log.Warn(msg, ex);
        }

        public static void Error(string msg, Exception ex = null)
        {
            Log.Error(msg, ex);
        }
    }
}

/*
 * Gives static logging methods per channel type. The static constructor runs once for each closed
 * Log<TChannel>. It builds a private log4net repository, attaches the channel's level and
 * appenders to the logger named by the channel, and registers the application name with
 * LoggingService. Info, Warn, Error and Fatal send each message to LoggingService first and then
 * to log4net. Open can later move the rolling files to another folder. Log is shorthand for the
 * Default channel.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using System;
using System.Diagnostics;
using System.IO;

namespace selleVik
{
    /// <summary>
    /// Send log messages to visual studio debug window and into the file.
    /// </summary>
    public sealed class Log : Log<Default>
    {
    }

    /// <summary>
    /// The new() constraint lets the static constructor create the channel that supplies its
    /// settings.
    /// </summary>
    public class Log<TChannel> where TChannel : Channel, new()
    {
        /// <summary>
        /// Shared by every call made through this TChannel.
        /// </summary>
        private static readonly ILog logger;
        static Log()
        {
            TChannel channel = new TChannel();
            // A GUID-named repository keeps this channel's appenders separate from other channels
            // and from log4net's default repository.
            var repository = LoggerManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository);
            // The channel is converted to its logger name through Channel's implicit string
            // operator.
            logger = LogManager.GetLogger(repository.Name, channel);
            // If the repository is not a Hierarchy, no channel appenders or level are attached.
            if (repository is log4net.Repository.Hierarchy.Hierarchy hierarchy)
            {
                if (hierarchy.GetLogger(channel) is log4net.Repository.Hierarchy.Logger log4net_logger)
                {
                    foreach (var appender in channel.Appenders)
                    {
                        // This assigns the same channel level on every pass.
                        log4net_logger.Level = channel.Level;
                        log4net_logger.AddAppender(appender);
                        if (appender is log4net.Core.IOptionHandler option_handler)
                        {
                            // Appenders that handle options need ActivateOptions; without it, file
                            // appenders would not open their file.
                            option_handler.ActivateOptions();
                            if (appender is FileAppender file_appender)
                            {
                                // When a channel has several file appenders, the last one seen
                                // sets FileName.
                                FileName = file_appender.File;
                            }
                        }
                    }
                }
            }
            // This trims the name the same way Channel.GetFileName does, so AppName matches the
            // log file's base name.
            AppName = AppDomain.CurrentDomain.FriendlyName.Replace("|vstolocal", null);
            LoggingService.SetLoggerName(AppName);
        }

        /// <summary>
        /// Reports only log4net's level check, not LoggingService's.
        /// </summary>
        public static bool IsInfoEnabled => logger.IsInfoEnabled;
        public static void Info(object message) { LoggingService.Info(message); logger.Info(message); }
        public static void Info(object message, Exception exception) { LoggingService.Info(message, exception); logger.Info(message, exception); }
        public static void InfoFormat(string format, params object[] args) { LoggingService.InfoFormatted(format, args); logger.InfoFormat(format, args); }

        public static bool IsWarnEnabled => logger.IsWarnEnabled;
        public static void Warn(object message) { LoggingService.Warn(message); logger.Warn(message); }
        public static void Warn(object message, Exception exception) { LoggingService.Warn(message, exception); logger.Warn(message, exception); }
        public static void WarnFormat(string format, params object[] args) { LoggingService.WarnFormatted(format, args); logger.WarnFormat(format, args); }

        public static bool IsErrorEnabled => logger.IsErrorEnabled;
        public static void Error(object message) { LoggingService.Error(message); logger.Error(message); }
        public static void Error(object message, Exception exception) { LoggingService.Error(message, exception); logger.Error(message, exception); }
        public static void ErrorFormat(string format, params object[] args) { LoggingService.ErrorFormatted(format, args); logger.ErrorFormat(format, args); }

        public static bool IsFatalEnabled => logger.IsFatalEnabled;
        public static void Fatal(object message) { LoggingService.Fatal(message); logger.Fatal(message); }
        public static void Fatal(object message, Exception exception) { LoggingService.Fatal(message, exception); logger.Fatal(message, exception); }
        public static void FatalFormat(string format, params object[] args) { LoggingService.FatalFormatted(format, args); logger.FatalFormat(format, args); }

        public static bool IsDebugEnabled => logger.IsDebugEnabled;
        /// <summary>
        /// The compiler drops calls to these methods, along with their argument evaluation, unless
        /// DEBUG is defined where they are called. This overload goes to LoggingService and the
        /// debugger output instead of the log4net logger.
        /// </summary>
        [Conditional("DEBUG")] public static void Debug(object message) { LoggingService.Debug(message); System.Diagnostics.Debug.WriteLine(message); }
        /// <summary>
        /// Unlike Debug(object), these go only to log4net.
        /// </summary>
        [Conditional("DEBUG")] public static void Debug(object message, Exception exception) => logger.Debug(message, exception);
        [Conditional("DEBUG")] public static void DebugFormat(string format, params object[] args) => logger.DebugFormat(format, args);
        [Conditional("DEBUG")] public static void DebugFormat(IFormatProvider provider, string format, params object[] args) => logger.DebugFormat(provider, format, args);

        /// <summary>
        /// Moves this channel's rolling files into <paramref name="logFolder"/> under the same names,
        /// keeping <paramref name="maxFileCount"/> files of at most <paramref name="maxLength"/> bytes.
        /// </summary>
        public static void Open(string logFolder, int maxFileCount, int maxLength)
        {
            // This enumerates every appender in this channel's repository, but only rolling file
            // appenders are changed.
            foreach (var appender in logger.Logger.Repository.GetAppenders())
            {
                if (appender is RollingFileAppender rolling_appender)
                {
                    // Keeps the file name and changes the folder: Logs\App.exe.log with logFolder
                    // D:\logs becomes D:\logs\App.exe.log.
                    rolling_appender.File = Path.Combine(logFolder, Path.GetFileName(rolling_appender.File));
                    // The active file counts toward the total, so maxFileCount 3 leaves two
                    // backups.
                    rolling_appender.MaxSizeRollBackups = maxFileCount - 1;
                    rolling_appender.MaxFileSize = maxLength;
                    // Reapplies the new path and limits so the appender writes to the new
                    // location.
                    rolling_appender.ActivateOptions();
                    FileName = rolling_appender.File;
                }
            }
        }

        /// <summary>
        /// Set by the static constructor and updated by each call to Open.
        /// </summary>
        public static string FileName { get; private set; }
        public static string AppName { get; }
    }
}

using log4net;
using System;

namespace selleVik
{
    /// <summary>
    /// The central service every <see cref="Log{TChannel}"/> call reaches first: one process-wide
    /// logger in log4net's default repository, which the program's own log4net configuration (when
    /// it has one) sets up. It never throws to its caller and never calls <see cref="Log"/>, whose
    /// static constructor reaches it.
    /// </summary>
    public static class LoggingService
    {
        private static ILog logger = LogManager.GetLogger(typeof(LoggingService).Assembly, nameof(LoggingService));

        public static void SetLoggerName(string name) => Try(() => logger = LogManager.GetLogger(typeof(LoggingService).Assembly, name));

        public static void Debug(object message) => Try(() => logger.Debug(message));

        public static void Info(object message) => Try(() => logger.Info(message));
        public static void Info(object message, Exception exception) => Try(() => logger.Info(message, exception));
        public static void InfoFormatted(string format, params object[] args) => Try(() => logger.InfoFormat(format, args));

        public static void Warn(object message) => Try(() => logger.Warn(message));
        public static void Warn(object message, Exception exception) => Try(() => logger.Warn(message, exception));
        public static void WarnFormatted(string format, params object[] args) => Try(() => logger.WarnFormat(format, args));

        public static void Error(object message) => Try(() => logger.Error(message));
        public static void Error(object message, Exception exception) => Try(() => logger.Error(message, exception));
        public static void ErrorFormatted(string format, params object[] args) => Try(() => logger.ErrorFormat(format, args));

        public static void Fatal(object message) => Try(() => logger.Fatal(message));
        public static void Fatal(object message, Exception exception) => Try(() => logger.Fatal(message, exception));
        public static void FatalFormatted(string format, params object[] args) => Try(() => logger.FatalFormat(format, args));

        private static void Try(Action write)
        {
            try
            {
                write();
            }
            catch (Exception)
            {
                // Logging must never break its caller.
            }
        }
    }
}

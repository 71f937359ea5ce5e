/*
 * Describes a logging channel: each subclass supplies a level and a set of appenders, which the
 * constructor reads once into read-only properties. The helpers build a rolling UTF-8 log file
 * under a Logs folder beside the application. The string conversion gives each channel type its
 * own logger name.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace selleVik
{
    public abstract class Channel
    {
        internal Level Level { get; }
        internal IEnumerable<IAppender> Appenders { get; }

        protected abstract Level GetLevel();
        protected abstract IEnumerable<IAppender> GetAppenders();

        protected Channel()
        {
            // Both abstract methods run from this base constructor, before the derived constructor
            // body, so overrides must not depend on fields the subclass sets later.
            Level = GetLevel();
            Appenders = GetAppenders();
        }
        protected string GetFileName(string infix = null)
        {
            // For example, "App.exe" with infix ".IPC", run non-interactively, gives
            // BaseDirectory\Logs\App.exe.IPC.svc.log.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName.Replace("|vstolocal", null) + infix + (Environment.UserInteractive ? null : ".svc") + ".log");
        }
        protected IAppender GetDefaultAppender(string infix = null)
        {
            try
            {
                // The file is capped at 4MB with one backup, and the exclusive lock holds the file
                // open while the appender is active.
                RollingFileAppender appender = new RollingFileAppender
                {
                    MaximumFileSize = "4MB",
                    MaxSizeRollBackups = 1,
                    Encoding = Encoding.UTF8,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    AppendToFile = true,
                    StaticLogFileName = true,
                    PreserveLogFileNameExtension = true,
                    LockingModel = new FileAppender.ExclusiveLock(),
                    Layout = GetDefaultLayout(),
                    File = GetFileName(infix),
                };
                return appender;
            }
            catch (Exception)
            {
                // On failure the caller receives null in place of an appender.
                return null;
            }
        }
        protected ILayout GetDefaultLayout() => new log4net.Layout.PatternLayout("[%date][%2thread][%5level]%message%newline");

        /// <summary>
        /// For example, Default becomes "log4net.selleVik.Default.logger", which names the logger
        /// in that channel's repository.
        /// </summary>
        public static implicit operator string(Channel channel) => "log4net." + channel.GetType().FullName + ".logger";
    }
}

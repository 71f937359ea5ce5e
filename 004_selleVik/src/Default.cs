/*
 * Defines the default channel. It accepts every level and writes each message both to the shared
 * log file and to a colour-coded console.
 */
using log4net.Appender;
using log4net.Core;
using System;
using System.Collections.Generic;

namespace selleVik
{
    /// <summary>
    /// Send log messages to the console and into the file.
    /// </summary>
    public sealed class Default : Channel
    {
        /// <summary>
        /// Level.All lets every message through, including Debug.
        /// </summary>
        protected override Level GetLevel() => Level.All;
        protected override IEnumerable<IAppender> GetAppenders()
        {
            // The console uses the same pattern layout as the file, so both outputs carry
            // identical lines.
            ManagedColoredConsoleAppender appender_console = new ManagedColoredConsoleAppender { Layout = GetDefaultLayout() };
            // Each mapping sets the foreground colour for one level, so Info appears green and
            // Warn appears yellow.
            appender_console.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Info, ForeColor = ConsoleColor.Green });
            appender_console.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Warn, ForeColor = ConsoleColor.Yellow });
            appender_console.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Error, ForeColor = ConsoleColor.DarkRed });
            appender_console.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Fatal, ForeColor = ConsoleColor.Magenta });
            appender_console.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Debug, ForeColor = ConsoleColor.Cyan });
            // The file appender comes first. It takes no infix, so it writes the plain application
            // log file.
            return new IAppender[] { GetDefaultAppender(), appender_console };
        }
    }
}

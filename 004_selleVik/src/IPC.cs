using log4net.Core;
using System.Collections.Generic;

namespace selleVik
{
    /// <summary>
    /// Send log messages into the IPC log file.
    /// </summary>
    public sealed class IPC : Channel
    {
        protected override Level GetLevel() => Level.All;
        protected override IEnumerable<log4net.Appender.IAppender> GetAppenders()
        {
            // The ".IPC" infix gives this channel its own file beside the main log.
            return new log4net.Appender.IAppender[] { GetDefaultAppender(".IPC") };
        }
    }
}

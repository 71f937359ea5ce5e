using log4net.Core;
using System.Collections.Generic;

namespace selleVik
{
    /// <summary>
    /// Send log messages into the UDP log file.
    /// </summary>
    public sealed class Udp : Channel
    {
        protected override Level GetLevel() => Level.All;
        protected override IEnumerable<log4net.Appender.IAppender> GetAppenders()
        {
            // The infix ".IPC.Udp" keeps this file apart from the IPC channel's.
            return new log4net.Appender.IAppender[] { GetDefaultAppender(".IPC.Udp") };
        }
    }
}

using System.Linq;

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// This class is used to communicate the heartbeat from the service to the client using a
    /// <c>ServiceStateMonitor</c> object.
    /// </summary>
    public class HeatbeatEventArgs
    {
        /// <summary>
        /// Only code in this assembly can construct it.
        /// </summary>
        internal HeatbeatEventArgs(long heartbeatCount)
        {
            // The count is stored as passed; a client can compare it with the previous value to
            // spot heartbeats it did not receive.
            HeartbeatCount = heartbeatCount;
        }

        /// <summary>
        /// The heartbeat count.
        /// </summary>
        public long HeartbeatCount { get; private set; }
    };
}

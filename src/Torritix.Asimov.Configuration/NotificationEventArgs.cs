using System.Linq;

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// This class is used to communicate generic notifications from the service to the client using a
    /// <c>ServiceStateMonitor</c> object.
    /// </summary>
    public class NotificationEventArgs
    {
        /// <summary>
        /// Internal constructor, so only this assembly creates notifications for clients.
        /// </summary>
        internal NotificationEventArgs(long notificationSequence, string content)
        {
            // The parameter name differs from the property name, and no check here enforces that
            // the sequence increases.
            Sequence = notificationSequence;
            // Content is stored as given, with no null or length check, so readers must allow
            // null.
            Content = content;
        }

        /// <summary>
        /// The monotonically increasing sequence number.
        /// </summary>
        public long Sequence { get; private set; }

        /// <summary>
        /// The message content.
        /// </summary>
        public string Content { get; private set; }
    };
}

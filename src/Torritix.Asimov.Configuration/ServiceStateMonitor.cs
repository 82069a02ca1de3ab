using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// Carries the service's state changes, heartbeat, notifications and operation progress from the
    /// service process to its client processes. The service-side monitor writes them to one shared
    /// file; each client-side monitor reads that file about once a second and raises its events.
    /// </summary>
    public class ServiceStateMonitor : IDisposable
    {
        /// <summary>
        /// The states of the service.
        /// </summary>
        public enum ServiceStates { Unknown, Starting, Idle, Busy, Stopping, Stopped }

        /// <summary>
        /// The kinds of operation that progress is reported for.
        /// </summary>
        public enum OperationCategory { Indeterminate, Publishing, Application, Library, ShellExecute }

        /// <summary>
        /// A rough estimate of the time remaining until an operation completes.
        /// </summary>
        public enum EstimatedDuration { Unknown, Seconds, Minutes, Hours }

        /// <summary>
        /// The most notifications, and the most progress entries, that the service keeps; older ones
        /// drop out, and a client sees the loss as a gap in the sequence.
        /// </summary>
        private const int MaxEntries = 100;

        internal static readonly string _FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Torritix", "Asimov", "ServiceState.dat");

        /// <summary>
        /// Guards the fields below, so a timer tick never interleaves with a call or another tick.
        /// </summary>
        private readonly object _Lock = new object();
        private readonly bool _IsService;
        private readonly List<NotificationEventArgs> _Notifications = new List<NotificationEventArgs>();
        private readonly List<OperationProgressChangedEventArgs> _Progress = new List<OperationProgressChangedEventArgs>();
        private Timer _Timer;

        // On the service side these are the latest values sent; on the client side, the latest
        // values received.
        private ServiceStateChangedEventArgs _State;
        private long _HeartbeatCount;
        private long _NotificationSequence;
        private long _ProgressSequence;

        /// <summary>
        /// Only <c>StateMonitorFactory</c> creates monitors.
        /// </summary>
        /// <param name="isService"> <c>true</c> for the service side, which writes the shared file;
        /// <c>false</c> for a client side, which reads it.</param>
        internal ServiceStateMonitor(bool isService)
        {
            _IsService = isService;
            _State = new ServiceStateChangedEventArgs(ServiceStates.Unknown, ServiceStates.Unknown, 0,
                DateTime.UtcNow, false);
            if (isService)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_FilePath));
                WriteFile();
            }
            _Timer = new Timer(OnTimer, null, 1000, 1000);
        }

        /// <summary>
        /// Raised on the client side when the service changes its state.
        /// </summary>
        public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;

        /// <summary>
        /// Raised on the client side when the service's heartbeat count changes.
        /// </summary>
        public event EventHandler<HeatbeatEventArgs> Heartbeat;

        /// <summary>
        /// Raised on the client side for each notification of the service.
        /// </summary>
        public event EventHandler<NotificationEventArgs> Notification;

        /// <summary>
        /// Raised on the client side for each progress entry of the service.
        /// </summary>
        public event EventHandler<OperationProgressChangedEventArgs> OperationProgressChanged;

        /// <summary>
        /// Changes the state of the service (service side only).
        /// </summary>
        /// <param name="newState"> The state after the change.</param>
        /// <param name="scheduledAction"> Indicates that this change may be because of a scheduled action.</param>
        public void ChangeState(ServiceStates newState, bool scheduledAction)
        {
            Send(() => _State = new ServiceStateChangedEventArgs(_State.NewState, newState, _State.Sequence + 1,
                DateTime.UtcNow, scheduledAction));
        }

        /// <summary>
        /// Sends a notification to the clients (service side only).
        /// </summary>
        /// <param name="content"> The message content, which may be <c>null</c>.</param>
        public void Notify(string content)
        {
            Send(() => Add(_Notifications, new NotificationEventArgs(++_NotificationSequence, content)));
        }

        /// <summary>
        /// Reports the progress of an operation to the clients (service side only). The parameters are
        /// those of <c>OperationProgressChangedEventArgs</c>; the sequence is given here.
        /// </summary>
        public void ReportProgress(string operationId, string operationName, string progressItemName,
            int currentItem, int totalItems, long bytesDownloaded, long totalBytesToDownload,
            float stageCompletion, float completion, string stage, OperationCategory operationCategory,
            EstimatedDuration estimatedDuration, bool completed, bool faulted, bool cancelRequested, bool canceled)
        {
            Send(() => Add(_Progress, new OperationProgressChangedEventArgs(++_ProgressSequence, operationId,
                operationName, progressItemName, currentItem, totalItems, bytesDownloaded, totalBytesToDownload,
                stageCompletion, completion, stage, operationCategory, estimatedDuration, completed, faulted,
                cancelRequested, canceled)));
        }

        /// <summary>
        /// Stops the timer, so the monitor neither beats nor reads any more.
        /// </summary>
        public void Dispose()
        {
            lock (_Lock)
            {
                _Timer?.Dispose();
                // A tick that was already queued sees this and does nothing.
                _Timer = null;
            }
        }

        private void Send(Action change)
        {
            if (!_IsService)
            {
                throw new InvalidOperationException("Only a service-side monitor can send.");
            }
            lock (_Lock)
            {
                change();
                WriteFile();
            }
        }

        private static void Add<T>(List<T> entries, T entry)
        {
            entries.Add(entry);
            if (entries.Count > MaxEntries)
            {
                entries.RemoveAt(0);
            }
        }

        private void OnTimer(object state)
        {
            lock (_Lock)
            {
                if (_Timer == null)
                {
                    return;
                }
                if (_IsService)
                {
                    _HeartbeatCount++;
                    WriteFile();
                }
                else
                {
                    ReadFile();
                }
            }
        }

        private void WriteFile()
        {
            // FileShare.ReadWrite on both sides: on Linux a writer's FileShare.Read becomes an
            // exclusive lock, and the next write would then fail while a client reads.
            using (var writer = new BinaryWriter(new FileStream(_FilePath, FileMode.Create, FileAccess.Write,
                FileShare.ReadWrite)))
            {
                writer.Write((int)_State.PriorState);
                writer.Write((int)_State.NewState);
                writer.Write(_State.Sequence);
                writer.Write(_State.TransitionTime.ToBinary());
                writer.Write(_State.ScheduledAction);
                writer.Write(_HeartbeatCount);
                writer.Write(_Notifications.Count);
                foreach (var notification in _Notifications)
                {
                    writer.Write(notification.Sequence);
                    WriteString(writer, notification.Content);
                }
                writer.Write(_Progress.Count);
                foreach (var progress in _Progress)
                {
                    writer.Write(progress.ProgressSequence);
                    WriteString(writer, progress.OperationId);
                    WriteString(writer, progress.OperationName);
                    WriteString(writer, progress.ProgressItemName);
                    writer.Write(progress.CurrentItem);
                    writer.Write(progress.TotalItems);
                    writer.Write(progress.BytesDownloaded);
                    writer.Write(progress.TotalBytesToDownload);
                    writer.Write(progress.StageCompletion);
                    writer.Write(progress.Completion);
                    WriteString(writer, progress.Stage);
                    writer.Write((int)progress.OperationCategory);
                    writer.Write((int)progress.EstimatedDuration);
                    writer.Write(progress.Completed);
                    writer.Write(progress.Faulted);
                    writer.Write(progress.CancelRequested);
                    writer.Write(progress.Canceled);
                }
            }
        }

        private void ReadFile()
        {
            ServiceStateChangedEventArgs state;
            long heartbeatCount;
            var notifications = new List<NotificationEventArgs>();
            var progress = new List<OperationProgressChangedEventArgs>();
            try
            {
                // The whole file is read at once, so the service's next write cannot change it midway.
                var buffer = new MemoryStream();
                using (var stream = new FileStream(_FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.CopyTo(buffer);
                }
                buffer.Position = 0;
                var reader = new BinaryReader(buffer);
                state = new ServiceStateChangedEventArgs((ServiceStates)reader.ReadInt32(),
                    (ServiceStates)reader.ReadInt32(), reader.ReadInt64(), DateTime.FromBinary(reader.ReadInt64()),
                    reader.ReadBoolean());
                heartbeatCount = reader.ReadInt64();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    notifications.Add(new NotificationEventArgs(reader.ReadInt64(), ReadString(reader)));
                }
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    progress.Add(new OperationProgressChangedEventArgs(reader.ReadInt64(), ReadString(reader),
                        ReadString(reader), ReadString(reader), reader.ReadInt32(), reader.ReadInt32(),
                        reader.ReadInt64(), reader.ReadInt64(), reader.ReadSingle(), reader.ReadSingle(),
                        ReadString(reader), (OperationCategory)reader.ReadInt32(),
                        (EstimatedDuration)reader.ReadInt32(), reader.ReadBoolean(), reader.ReadBoolean(),
                        reader.ReadBoolean(), reader.ReadBoolean()));
                }
            }
            catch (IOException)
            {
                // A missing or half-written file is no news on this tick.
                return;
            }

            // A heartbeat count lower than the last one means the service restarted, so all its
            // sequences start over.
            bool restarted = heartbeatCount < _HeartbeatCount;
            if (restarted)
            {
                _NotificationSequence = 0;
                _ProgressSequence = 0;
            }
            if (state.Sequence != 0 && (restarted || state.Sequence != _State.Sequence))
            {
                ServiceStateChanged?.Invoke(this, state);
            }
            _State = state;
            if (heartbeatCount != _HeartbeatCount)
            {
                Heartbeat?.Invoke(this, new HeatbeatEventArgs(heartbeatCount));
            }
            _HeartbeatCount = heartbeatCount;
            foreach (var notification in notifications)
            {
                if (notification.Sequence > _NotificationSequence)
                {
                    _NotificationSequence = notification.Sequence;
                    Notification?.Invoke(this, notification);
                }
            }
            foreach (var entry in progress)
            {
                if (entry.ProgressSequence > _ProgressSequence)
                {
                    _ProgressSequence = entry.ProgressSequence;
                    OperationProgressChanged?.Invoke(this, entry);
                }
            }
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            // A flag before the string, so that a null string stays null.
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }
    }
}

/*
 * Tests the monitor end to end within one process. A service-side monitor built directly writes
 * the shared file, and the factory's client-side monitor reads it on its timer. Each test collects
 * events in a BlockingCollection and waits at most five seconds per event, so a missing event
 * fails the test instead of hanging. Dispose stops both monitors after each test, so the next test
 * starts with a new client.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Torritix.Asimov.Configuration;
using Xunit;
using static Torritix.Asimov.Configuration.ServiceStateMonitor;

namespace Torritix.Asimov.Tests
{
    /// <summary>
    /// Every test here shares the one state file and the factory's singleton, so they stay in one
    /// class, which xunit runs one test at a time. The client is the factory's; the service in the
    /// same process is a second monitor.
    /// </summary>
    public class ServiceStateMonitorTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new class instance for each test, so every test gets a service whose
        /// sequences start at zero and whose constructor has already written the file.
        /// </summary>
        private ServiceStateMonitor _Service = new ServiceStateMonitor(true);

        public void Dispose()
        {
            _Service.Dispose();
            StateMonitorFactory.Dispose();
        }

        private static T Next<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T received, TimeSpan.FromSeconds(5)), "no event arrived");
            return received;
        }

        [Fact]
        public void StateChangeReachesClient()
        {
            var states = new BlockingCollection<ServiceStateChangedEventArgs>();
            StateMonitorFactory.CreateClientInstance().ServiceStateChanged += (sender, e) => states.Add(e);
            _Service.ChangeState(ServiceStates.Starting, false);
            _Service.ChangeState(ServiceStates.Busy, true);

            // The client first reads a second after it is created, so both changes land before
            // that read and it raises one event carrying only the latest state.
            var changed = Next(states);
            Assert.Equal(ServiceStates.Starting, changed.PriorState);
            Assert.Equal(ServiceStates.Busy, changed.NewState);
            Assert.Equal(2, changed.Sequence);
            Assert.True(changed.ScheduledAction);
        }

        [Fact]
        public void HeartbeatsArriveWithRisingCounts()
        {
            var beats = new BlockingCollection<HeatbeatEventArgs>();
            StateMonitorFactory.CreateClientInstance().Heartbeat += (sender, e) => beats.Add(e);

            // The service beats once a second; the client raises an event only when the count
            // differs from the last one it read, so the second count must be higher.
            long first = Next(beats).HeartbeatCount;
            Assert.True(Next(beats).HeartbeatCount > first);
        }

        [Fact]
        public void NotificationsArriveInOrderAndNullStaysNull()
        {
            var notifications = new BlockingCollection<NotificationEventArgs>();
            StateMonitorFactory.CreateClientInstance().Notification += (sender, e) => notifications.Add(e);
            _Service.Notify("first");
            // A null content crosses the file through the flag written before each string, and
            // comes back as null rather than empty.
            _Service.Notify(null);

            var first = Next(notifications);
            var second = Next(notifications);
            Assert.Equal((1, "first"), (first.Sequence, first.Content));
            Assert.Equal((2, null), (second.Sequence, second.Content));
        }

        [Fact]
        public void ProgressArrivesWithEveryField()
        {
            var progress = new BlockingCollection<OperationProgressChangedEventArgs>();
            StateMonitorFactory.CreateClientInstance().OperationProgressChanged += (sender, e) => progress.Add(e);
            _Service.ReportProgress("op-1", "update", "file.cab", 3, 7, 300, 700, 0.5f, 0.25f, "Downloading",
                OperationCategory.Publishing, EstimatedDuration.Minutes, true, false, true, false);

            var entry = Next(progress);
            // Sequence 1 because the service is new; the tuples compare every field in one
            // assertion.
            Assert.Equal((1, "op-1", "update", "file.cab", 3, 7, 300, 700),
                (entry.ProgressSequence, entry.OperationId, entry.OperationName, entry.ProgressItemName,
                entry.CurrentItem, entry.TotalItems, entry.BytesDownloaded, entry.TotalBytesToDownload));
            Assert.Equal((0.5f, 0.25f, "Downloading", OperationCategory.Publishing, EstimatedDuration.Minutes),
                (entry.StageCompletion, entry.Completion, entry.Stage, entry.OperationCategory, entry.EstimatedDuration));
            Assert.Equal((true, false, true, false),
                (entry.Completed, entry.Faulted, entry.CancelRequested, entry.Canceled));
        }

        [Fact]
        public void FactoryFixesModeOnFirstCreateAndOnlyServiceSends()
        {
            Assert.Null(StateMonitorFactory.GetInstance());
            var client = StateMonitorFactory.CreateClientInstance();
            // The first create fixes the mode, so asking for a service afterwards returns the same
            // client instance.
            Assert.Same(client, StateMonitorFactory.CreateServiceInstance());
            Assert.Same(client, StateMonitorFactory.GetInstance());
            // Sending from a client-side monitor throws instead of writing the file.
            Assert.Throws<InvalidOperationException>(() => client.ChangeState(ServiceStates.Idle, false));

            StateMonitorFactory.Dispose();
            Assert.Null(StateMonitorFactory.GetInstance());
            // After Dispose the factory creates a new monitor in the requested mode, which may now
            // send.
            StateMonitorFactory.CreateServiceInstance().ChangeState(ServiceStates.Idle, false);
        }

        [Fact]
        public void LateClientReceivesOnlyTheLatestHundredProgressEntries()
        {
            // 105 entries against the cap of 100 drop the first five, leaving sequences 6 to 105
            // in the file.
            for (int i = 1; i <= 105; i++)
            {
                _Service.ReportProgress("op", "update", "item", i, 105, 0, 0, 0, 0, "Applying",
                    OperationCategory.Library, EstimatedDuration.Seconds, false, false, false, false);
            }
            var progress = new BlockingCollection<OperationProgressChangedEventArgs>();
            StateMonitorFactory.CreateClientInstance().OperationProgressChanged += (sender, e) => progress.Add(e);

            // The late client starts from sequence 0, so its first read raises every kept entry in
            // order, and the gap shows as starting at 6.
            for (long sequence = 6; sequence <= 105; sequence++)
            {
                Assert.Equal(sequence, Next(progress).ProgressSequence);
            }
        }

        [Fact]
        public void ClientSurvivesHalfWrittenFileAndStartsOverWhenServiceRestarts()
        {
            var notifications = new BlockingCollection<NotificationEventArgs>();
            var beats = new BlockingCollection<HeatbeatEventArgs>();
            var client = StateMonitorFactory.CreateClientInstance();
            client.Notification += (sender, e) => notifications.Add(e);
            client.Heartbeat += (sender, e) => beats.Add(e);
            _Service.Notify("before");
            Assert.Equal("before", Next(notifications).Content);
            Next(beats);

            // Disposing stops the service's heartbeat writes, so the truncated file is not
            // overwritten while the client reads it.
            _Service.Dispose();
            using (var stream = new FileStream(ServiceStateMonitor._FilePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // A truncated file must not make the client raise anything; ReadFile drops a tick
                // on IOException, which covers reading past the end.
                stream.SetLength(stream.Length / 2);
            }
            Assert.False(notifications.TryTake(out _, TimeSpan.FromSeconds(1.5)));

            // A fresh service writes its heartbeat count from zero, below what the client last
            // saw, which the client takes as a restart and resets its sequences; otherwise
            // "after", numbered 1 again, would not count as newer than "before".
            _Service = new ServiceStateMonitor(true);
            _Service.Notify("after");
            var after = Next(notifications);
            Assert.Equal((1, "after"), (after.Sequence, after.Content));
        }
    }
}

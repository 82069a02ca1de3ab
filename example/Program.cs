/*
 * Runs as either side of the state monitor, chosen by the single command-line argument. The
 * service steps through Starting, Idle and Busy, and reports one progress entry for each
 * ProgressStage value while busy. It then returns to Idle and turns each line of standard input
 * into a notification until input ends, then goes to Stopped and disposes the factory's monitor.
 * The client hooks printers to the monitor's four events and then keeps the process alive, because
 * the events are raised from the monitor's timer and not from this thread.
 */
using System;
using System.Threading;
using Torritix.Asimov.Configuration;
using Torritix.Asimov.Update;
using static Torritix.Asimov.Configuration.ServiceStateMonitor;

namespace Torritix.Asimov.Example
{
    /// <summary>
    /// Plays both programs that use the library: a service that sends its state, the progress of one
    /// update and a notification for each line of standard input, and a client that prints what arrives.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other argument count, including none, leaves mode null and falls through to the
            // usage message.
            string mode = args.Length == 1 ? args[0] : null;
            if (mode == "service")
            {
                RunService();
            }
            else if (mode == "client")
            {
                RunClient();
            }
            else
            {
                Console.WriteLine("usage: dotnet run --project example -- service");
                Console.WriteLine("       dotnet run --project example -- client");
                // Exit code 1 marks a bad invocation; both modes return 0 once they finish.
                return 1;
            }
            return 0;
        }

        private static void RunService()
        {
            var monitor = StateMonitorFactory.CreateServiceInstance();
            ChangeState(monitor, ServiceStates.Starting);
            ChangeState(monitor, ServiceStates.Idle);
            ChangeState(monitor, ServiceStates.Busy);
            var stages = (ProgressStage[])Enum.GetValues(typeof(ProgressStage));
            for (int item = 1; item <= stages.Length; item++)
            {
                // Items count from 1, so the last entry reaches exactly 1 and is the only one
                // marked completed; with four stages, item 2 would give 0.5, printed as 50 %.
                float completion = (float)item / stages.Length;
                bool completed = item == stages.Length;
                // Each stage is reported as fully done (stage completion 1) with no bytes
                // downloaded; the four trailing flags are completed, faulted, cancel requested and
                // canceled.
                monitor.ReportProgress("update-1", "Update", "stage " + item, item, stages.Length, 0, 0, 1,
                    completion, stages[item - 1].ToString(), OperationCategory.Library, EstimatedDuration.Seconds,
                    completed, false, false, false);
                Console.WriteLine($"progress: {stages[item - 1]} {item}/{stages.Length} {completion:P0}"
                    + (completed ? " completed" : ""));
                // As if each stage took a while, so that the client reads them while the service is busy.
                Thread.Sleep(300);
            }
            ChangeState(monitor, ServiceStates.Idle);
            string line;
            // ReadLine returns null when standard input ends, which is the only way out of the
            // notification loop.
            while ((line = Console.ReadLine()) != null)
            {
                monitor.Notify(line);
                Console.WriteLine("notification: " + line);
            }
            ChangeState(monitor, ServiceStates.Stopped);
            // The Stopped state written just before stays in the shared file after the timer
            // stops, so a client still reads it.
            StateMonitorFactory.Dispose();
        }

        private static void ChangeState(ServiceStateMonitor monitor, ServiceStates state)
        {
            monitor.ChangeState(state, false);
            Console.WriteLine("state: " + state);
            // A client reads the current transition about once a second, so each one is held longer.
            Thread.Sleep(1500);
        }

        private static void RunClient()
        {
            var monitor = StateMonitorFactory.CreateClientInstance();
            // These handlers run on the client monitor's timer thread, inside its lock, so a slow
            // handler delays the next read.
            monitor.ServiceStateChanged += (sender, e) => Console.WriteLine(
                $"state {e.Sequence}: {e.PriorState} -> {e.NewState} at {e.TransitionTime:u}"
                + (e.ScheduledAction ? " (scheduled)" : ""));
            monitor.Heartbeat += (sender, e) => Console.WriteLine($"heartbeat {e.HeartbeatCount}");
            monitor.Notification += (sender, e) => Console.WriteLine($"notification {e.Sequence}: {e.Content}");
            monitor.OperationProgressChanged += (sender, e) => Console.WriteLine(
                $"progress {e.ProgressSequence}: {e.OperationName} item {e.CurrentItem}/{e.TotalItems}"
                + $" stage {e.Stage} {e.Completion:P0} completed={e.Completed} faulted={e.Faulted}"
                + $" cancelRequested={e.CancelRequested} canceled={e.Canceled}");
            // Input lines are ignored; reading only keeps the process alive until input ends.
            while (Console.ReadLine() != null)
            {
            }
            StateMonitorFactory.Dispose();
        }
    }
}

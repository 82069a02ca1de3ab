using System;

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// This class is used to communicate the service state data of the service to the client using a
    /// <c>ServiceStateMonitor</c> object.
    /// </summary>
    public class ServiceStateChangedEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="priorState"> The prior state before the change.</param>
        /// <param name="newState"> The state after the change.</param>
        /// <param name="sequence"> The monotonically increasing number that is used to detect a change.</param>
        /// <param name="transitionTime"> The time at which the state changed.</param>
        /// <param name="scheduledAction"> Indicates that this change may be because of a scheduled action.
        /// You can use this to provide special consideration for scheduled operation events where appropriate.</param>

        internal ServiceStateChangedEventArgs(ServiceStateMonitor.ServiceStates priorState,
            ServiceStateMonitor.ServiceStates newState, long sequence, DateTime transitionTime,
            bool scheduledAction)
        {
            // All properties are set only here and have private setters, so an instance never
            // changes after construction.
            this.PriorState = priorState;
            this.NewState = newState;
            // Per the parameter docs, a client compares this with the last value it saw to tell a
            // new transition from a repeat.
            this.Sequence = sequence;
            // Stored as passed; the constructor does not convert it to UTC or local time.
            this.TransitionTime = transitionTime;
            // Set by the producer; readers should treat it as a hint that the change may come from
            // a scheduled action, not as proof.
            this.ScheduledAction = scheduledAction;
        }

        /// <summary>
        /// The state before the transition.
        /// </summary>
        public ServiceStateMonitor.ServiceStates PriorState { get; private set; }

        /// <summary>
        /// The state after the transition.
        /// </summary>
        public ServiceStateMonitor.ServiceStates NewState { get; private set; }

        /// <summary>
        /// The sequence for the current state transition.
        /// </summary>
        public long Sequence { get; private set; }

        /// <summary>
        /// The time at which the state transition occured.
        /// </summary>
        public DateTime TransitionTime { get; private set; }

        /// <summary>
        /// Whether or not this is an (un)scheduled operation.
        /// </summary>
        public bool ScheduledAction { get; private set; }
    };
}

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// A factory class for accessing a <c>ServiceStateMonitor</c> singleton.
    /// </summary>
    public static class StateMonitorFactory
    {
        /// <summary>
        /// Guards _Instance so the check-and-create and the dispose-and-clear steps never
        /// interleave across threads.
        /// </summary>
        private static readonly object _Lock = new object();
        private static ServiceStateMonitor _Instance;

        /// <summary>
        /// Get an instance of <c>ServiceStateMonitor</c> for service-side use.
        /// </summary>
        /// <returns> A wholly initialized <c>ServiceStateMonitor</c> object.</returns>
        public static ServiceStateMonitor CreateServiceInstance()
        {
            lock (_Lock)
            {
                if (_Instance == null)
                {
                    // Whichever Create method runs first fixes the mode; a later call to the other
                    // method returns this same instance unchanged.
                    _Instance = new ServiceStateMonitor(true);
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Get an instance of <c>ServiceStateMonitor</c> for client-side use.
        /// </summary>
        /// <returns> A wholly initialized <c>ServiceStateMonitor</c> object.</returns>
        public static ServiceStateMonitor CreateClientInstance()
        {
            lock (_Lock)
            {
                if (_Instance == null)
                {
                    // Same instance as the service path, so a process that calls
                    // CreateServiceInstance first gets a service-side monitor here.
                    _Instance = new ServiceStateMonitor(false);
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Get the created instance (for either service or client use).
        /// </summary>
        /// <returns> The previously created <c>ServiceStateMonitor</c> object, <c>null</c> if not yet
        /// created.</returns>
        public static ServiceStateMonitor GetInstance()
        {
            lock (_Lock)
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Dispose off any instance created.
        /// </summary>
        public static void Dispose()
        {
            lock (_Lock)
            {
                // Dispose runs before the field is cleared, both under the lock, so no caller can
                // fetch an instance that is being disposed.
                _Instance?.Dispose();
                // Clearing lets the next Create call build a fresh instance, possibly in the other
                // mode.
                _Instance = null;
            }
        }
    }
}

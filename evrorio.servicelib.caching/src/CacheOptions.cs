namespace evrorio.servicelib.caching {
    /// <summary>
    /// Represents an options that organizing behaviors of the caches.
    /// </summary>
    public sealed class CacheOptions {
        /// <summary>
        /// Gets an interval time until returned this instance to idle.
        /// </summary>
        public int IdleTransitionTime { get; } = 30 * 1000;

        /// <summary>
        /// Gets a time-to-live ot cached instance [ms].
        /// </summary>
        public int ItemTTL { get; } = 3 * 60 * 1000;

        /// <summary>
        /// Initialize new instance of the <see cref="CacheOptions"/> class.
        /// </summary>
        public CacheOptions() { }

        /// <summary>
        /// Initialize new instance of the <see cref="CacheOptions"/> class.
        /// </summary>
        /// <param name="idleTransitionTime">An interval time until returned this instance to idle.</param>
        /// <param name="itemTTL">A time-to-live ot cached instance [ms].</param>
        public CacheOptions( int idleTransitionTime, int itemTTL ) {
            // Both values are in milliseconds; the idle time is also the monitor's sleep interval,
            // so zero makes that thread spin without pausing.
            IdleTransitionTime = idleTransitionTime;
            ItemTTL = itemTTL;
        }
    }
}

using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib
{
    /// <summary>
    /// progress info used in "sending events" between plugins and hosts.
    /// </summary>
    public sealed class LoadItemDataProgressInfo
    {
        /// <summary>
        /// Counts are long so progress for entries beyond int.MaxValue bytes can be reported.
        /// </summary>
        public long CurrentBytes { get; }
        public long TotalBytes { get; }

        public LoadItemDataProgressInfo(long currentBytes, long totalBytes)
        {
            CurrentBytes = currentBytes;
            TotalBytes = totalBytes;
        }
    }
}

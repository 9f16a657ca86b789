using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib
{
    /// <summary>
    /// progress info used in "sending events" between plugins and hosts.
    /// </summary>
    public sealed class GetItemsProgressInfo
    {
        public int CurrentCount { get; }
        public int TotalCount { get; }

        /// <summary>
        /// Counts are stored unchecked; current may exceed total, and total may be zero.
        /// </summary>
        public GetItemsProgressInfo(int currentCount, int totalCount)
        {
            CurrentCount = currentCount;
            TotalCount = totalCount;
        }
    }
}

using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib
{
    /// <summary>
    /// progress info used in "sending events" between plugins and hosts.
    /// </summary>
    public sealed class GetSubarchivesProgressInfo
    {
        public int CurrentCount { get; }
        public int TotalCount { get; }

        /// <summary>
        /// Completed fraction, e.g. 3 of 12 gives 0.25; totals of zero or less give 0, not NaN or
        /// infinity.
        /// </summary>
        public double Progress => ((TotalCount > 0)
            ? ((double) CurrentCount / (double) TotalCount) : 0.0);

        public GetSubarchivesProgressInfo(int currentCount, int totalCount)
        {
            CurrentCount = currentCount;
            TotalCount = totalCount;
        }
    }
}

namespace evrorio.baselib
{
    /// <summary>
    /// Ordered from least to most severe; the values run 0 to 4.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error,
        Critical,
    }
}

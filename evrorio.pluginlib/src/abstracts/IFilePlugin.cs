using evrorio.annotations;

namespace evrorio.pluginlib.abstracts
{
    /// <summary>
    /// A plugin which supports files with spcific suffixes.
    /// </summary>
    public interface IFilePlugin : IPlugin
    {
        /// <summary>
        /// Gets an array of supported suffixes.
        /// </summary>
        [NotNull]
        string[] SupportSuffixes { get; }
    }
}

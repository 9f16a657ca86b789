/*
 * Services a host offers to plugins: a logger, lookup of other plugins by file suffix, and a size
 * limit for picture decoding.
 */
using evrorio.annotations;
using evrorio.baselib.abstracts;

namespace evrorio.pluginlib.abstracts
{
    public interface IPluginHost
    {
        [NotNull]
        ILogger Logger { get; }

        [NotNull]
        IArchiveExtractPlugin FindArchiveExtractPlugin([NotNull] string suffix);
        [NotNull]
        IPictureDecodePlugin FindPictureDecodePlugin([NotNull] string suffix);
        System.Windows.Size GetPictureDecodeLimitSize();
    }
}

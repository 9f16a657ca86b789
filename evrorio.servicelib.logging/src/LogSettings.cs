/*
 * Holds fixed logging options: whether to write to a file and which file, whether to send entries
 * to Trace, and whether to add caller location to each entry.
 */
using evrorio.annotations;

namespace evrorio.servicelib.logging
{
    public sealed class LogSettings
    {
        public bool IsOutputToFile { get; }
        public bool IsUseTrace     { get; }

        [NotNull]
        public string FileName { get; }

        public bool AddFileInfo { get; }

        public LogSettings(bool isOutputToFile, [NotNull] string fileName, bool addFileInfo, bool isUseTrace)
        {
            IsOutputToFile = isOutputToFile;
            FileName       = fileName;
            AddFileInfo    = addFileInfo;
            IsUseTrace     = isUseTrace;
        }
    }
}

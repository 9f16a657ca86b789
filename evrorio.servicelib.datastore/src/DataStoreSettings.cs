/*
 * Carries the directory path where SqliteService creates its database files.
 */
using evrorio.annotations;

namespace evrorio.servicelib.datastore
{
    public sealed class DataStoreSettings
    {
        [NotNull]
        public string FilePath { get; }

        public DataStoreSettings([NotNull]string filePath)
        {
            FilePath = filePath;
        }
    }
}

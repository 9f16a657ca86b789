using System;
using evrorio.annotations;

namespace evrorio.corelib.service.datastore.attributes
{
    /// <summary>
    /// Names the database file (DataSource) and the table a stored type goes to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DataStoreAttribute : Attribute
    {
        [NotNull]
        public string DataSource { get; }

        [NotNull]
        public string Table { get; }

        public DataStoreAttribute([NotNull] string dataSource, [NotNull] string table)
        {
            DataSource = dataSource;
            Table = table;
        }
    }
}

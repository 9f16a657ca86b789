/*
 * Resolves and checks the reflection metadata a blob type needs for storage: its
 * DataStoreAttribute, which names the database file and table, and a companion memento type found
 * by name. SqliteService uses GetDataStoreAttribute to open connections, GetMementoType to choose
 * the protobuf type to deserialize into, and Instantiate to rebuild the blob from that memento.
 * VerifySerialization runs the same lookups up front and throws at the first missing piece.
 */
using ProtoBuf;
using System;
using System.Linq;
using evrorio.annotations;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;

namespace evrorio.servicelib.datastore
{
    internal static class DataStoreServiceHelper
    {
        [CanBeNull]
        public static Type GetMementoType([CanBeNull] Type sourceType)
        {
            if (sourceType == null)
            {
                return null;
            }

            // For a type App.Player the lookup is App.PlayerMemento in that type's own assembly.
            // If it is absent, the base type is tried next, so a subclass can reuse its parent's
            // memento. The chain ends with null once BaseType passes System.Object.
            var result = sourceType.Assembly.GetType(string.Format("{0}Memento", sourceType.FullName));
            if (result == null)
            {
                return GetMementoType(sourceType.BaseType);
            }

            return result;
        }

        [NotNull]
        public static TBlob Instantiate<TBlob>([NotNull]IMemento memento)
            where TBlob : IBlob
        {
            // The blob type needs a constructor taking the memento; otherwise
            // Activator.CreateInstance throws.
            return (TBlob)Activator.CreateInstance(typeof(TBlob), memento);
        }

        public static void VerifySerialization<TBlob>()
            where TBlob : IBlob
        {
            var blobType = typeof(TBlob);
            if (!blobType.IsDefined(typeof(DataStoreAttribute), true))
            {
                throw new InvalidOperationException(string.Format("Object({0}) has'nt 'DataAttribute'", blobType.FullName));
            }

            var mementoType = GetMementoType(blobType);
            if (mementoType == null)
            {
                throw new InvalidOperationException(string.Format("Object({0}) has'nt 'Memento'", blobType.FullName));
            }

            if (!mementoType.IsDefined(typeof(ProtoContractAttribute), false))
            {
                throw new InvalidOperationException(string.Format("Object({0}) has'nt 'ProtoContractAttribute'", mementoType.FullName));
            }
        }

        [NotNull]
        public static DataStoreAttribute GetDataStoreAttribute<TBlob>()
            where TBlob : IBlob
        {
            var blobType = typeof(TBlob);
            if (!(blobType.GetCustomAttributes(typeof(DataStoreAttribute), true).FirstOrDefault() is DataStoreAttribute dataAttribute))
            {
                throw new InvalidOperationException(string.Format("Object({0}) has'nt 'DataAttribute'", blobType.FullName));
            }

            return dataAttribute;
        }
    }
}

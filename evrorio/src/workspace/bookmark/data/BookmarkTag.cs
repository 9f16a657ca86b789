/*
 * Protobuf-stored tag that also acts as its own equality comparer: two tags are equal when their
 * names match with ordinal, case-sensitive comparison, and a null name hashes to 0.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace evrorio.workspace.bookmark.data
{
    [ProtoContract]
    public sealed class BookmarkTag : IEqualityComparer<BookmarkTag>
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        public bool Equals(BookmarkTag x, BookmarkTag y)
        {
            return x.Name.Equals(y.Name);
        }

        public int GetHashCode(BookmarkTag obj)
        {
            return obj.Name?.GetHashCode() ?? 0;
        }
    }
}

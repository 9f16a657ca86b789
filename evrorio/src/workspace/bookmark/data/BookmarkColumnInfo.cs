/*
 * Protobuf record of one bookmark list column: its property name and width.
 */
using ProtoBuf;

namespace evrorio.workspace.bookmark.data
{
    [ProtoContract]
    public sealed class BookmarkColumnInfo
    {
        [ProtoMember(1)]
        public string PropertyName { get; set; }
        [ProtoMember(2)]
        public double Width { get; set; }
    }
}

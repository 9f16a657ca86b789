/*
 * Column layout and the last sort column and direction of the bookmark list, filled in by the view
 * through the GetViewSettings message when saving.
 */
using ProtoBuf;
using System.ComponentModel;

namespace evrorio.workspace.bookmark.data
{
    [ProtoContract]
    public sealed class BookmarkViewSettings
    {
        [ProtoMember(1)]
        public string LastSortPropertyName { get; set; }
        [ProtoMember(2)]
        public ListSortDirection LastSortDirection { get; set; }
        [ProtoMember(3)]
        public BookmarkColumnInfo[] Columns { get; set; }
    }
}

/*
 * Flat protobuf record of one bookmark tree node, built from a folder or item view model when
 * saving. BookmarkSerializer.BuildTree reads these records back into nodes, taking each node's
 * name and parent only from Location.
 */
using ProtoBuf;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark.data
{
    [ProtoContract]
    public sealed class BookmarkData
    {
        /// <summary>
        /// ProtoMember numbers are the stored field tags, so renumbering one makes saved bookmarks
        /// load into the wrong property or none.
        /// </summary>
        [ProtoMember(1)]
        public BookmarkNodeType Type { get; set; }

        [ProtoMember(2)]
        public string Location { get; set; }
        
        [ProtoMember(3)]
        public string TagText { get; set; }

        [ProtoMember(4)]
        public string Source { get; set; }

        [ProtoMember(5)]
        public long UseCount { get; set; }

        [ProtoMember(6)]
        public long CreationTime { get; set; }

        [ProtoMember(7)]
        public long LastUsedTime { get; set; }

        [ProtoMember(8)]
        public bool IsExpanded { get; set; }

        [ProtoMember(9)]
        public BookmarkThumbnail Thumbnail { get; set; }

        public BookmarkData() { }

        public BookmarkData(BookmarkNodeViewModel node)
        {
            Type = node.Type;
            Location = BookmarkHelper.MakeLocation(node);
            TagText = node.TagText;
            IsExpanded = node.IsExpanded;

            // Only items carry source, use count, times and thumbnail; folder records leave them
            // at their defaults.
            if (node.Type == BookmarkNodeType.Item)
            {
                var item = (BookmarkItemViewModel) node;
                Source = item.Source;
                UseCount = item.UseCount;
                // ToBinary keeps the DateTimeKind, so DateTime.FromBinary in BuildTree restores
                // the same time.
                CreationTime = item.CreationTime.ToBinary();
                LastUsedTime = item.LastUsedTime.ToBinary();
                var thumb = item.Thumbnail;
                if (thumb != null)
                {
                    Thumbnail = new BookmarkThumbnail(thumb);
                }
            }
        }
    }
}

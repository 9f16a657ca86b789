/*
 * Protobuf contract for BookmarkSettings; renaming properties leaves saved data readable, but
 * renumbering tags does not.
 */
using ProtoBuf;
using evrorio.corelib.service.datastore.abstracts;

namespace evrorio.workspace.bookmark.data
{
    [ProtoContract]
    public sealed class BookmarkSettingsMemento : IMemento
    {
        [ProtoMember(1)]
        public bool IsSearchRegexEnabled { get; set; }
        [ProtoMember(2)]
        public bool IsSearchCaseSensitive { get; set; }
        [ProtoMember(3)]
        public bool IsSearchTagEnabled { get; set; }
        [ProtoMember(4)]
        public BookmarkData[] Datas { get; set; }
        [ProtoMember(5)]
        public BookmarkViewSettings ViewSettings { get; set; }
        [ProtoMember(6)]
        public bool IsDetailExpanded { get; set; }

        /// <summary>
        /// Id is kept at tag 100, apart from the data tags 1 to 6.
        /// </summary>
        [ProtoMember(100)]
        public string Id { get; set; }
    }
}

/*
 * Stored form of all bookmark state: search options, the detail pane flag, the flat node list and
 * the view settings. It converts to and from BookmarkSettingsMemento, the protobuf contract, by
 * copying each property across. The node array and the view settings object are shared by
 * reference, not cloned.
 */
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;

namespace evrorio.workspace.bookmark.data
{
    [DataStore("bookmark", "settings")]
    public sealed class BookmarkSettings : IBlob 
    {
        /// <summary>
        /// The full type name serves both as Id and as the key DeserializeAsync loads with.
        /// </summary>
        public static readonly string Signature = typeof(BookmarkSettings).FullName;

        public bool IsSearchRegexEnabled { get; set; }
        public bool IsSearchCaseSensitive { get; set; }
        public bool IsSearchTagEnabled { get; set; }
        public BookmarkData[] Datas { get; set; }
        public BookmarkViewSettings ViewSettings { get; set; }
        public bool IsDetailExpanded { get; set; }
        
        /// <summary>
        /// Starts with an empty node array and default view settings, so a fresh instance has
        /// neither of them null.
        /// </summary>
        public BookmarkSettings()
        {
            IsSearchRegexEnabled = false;
            IsSearchCaseSensitive = false;
            IsSearchTagEnabled = false;
            Datas = new BookmarkData[] {};
            ViewSettings = new BookmarkViewSettings();
            IsDetailExpanded = false;
        }
        public BookmarkSettings(BookmarkSettingsMemento memento)
        {
            IsSearchRegexEnabled = memento.IsSearchRegexEnabled;
            IsSearchCaseSensitive = memento.IsSearchCaseSensitive;
            IsSearchTagEnabled = memento.IsSearchTagEnabled;
            Datas = memento.Datas;
            ViewSettings = memento.ViewSettings;
            IsDetailExpanded = memento.IsDetailExpanded;
        }

        public string Id => Signature;
        /// <summary>
        /// Id is copied into the memento, which stores it under protobuf tag 100.
        /// </summary>
        public IMemento CreateMemento()
        {
            return new BookmarkSettingsMemento()
            {
                Id = Id,
                IsSearchRegexEnabled = IsSearchRegexEnabled,
                IsSearchTagEnabled = IsSearchTagEnabled,
                IsSearchCaseSensitive = IsSearchCaseSensitive,
                Datas = Datas,
                ViewSettings = ViewSettings,
                IsDetailExpanded = IsDetailExpanded,
            };
        }
    }
}

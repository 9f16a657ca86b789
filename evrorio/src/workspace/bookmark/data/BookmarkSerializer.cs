/*
 * Saves and restores the bookmark tree, with its search and view options, through the data store
 * service. Serialize flattens every node under the root folder into a depth-first list of
 * BookmarkData and stores it inside a BookmarkSettings. DeserializeAsync loads that object and
 * rebuilds the folder and item tree off the UI thread. It then applies the options, LoadedSettings
 * and the new root to the bookmark view model and sends SettingsLoaded. The tree is recovered only
 * from each record's Location, which is split at its last backslash into parent location and name.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using evrorio.configuration;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.messages;

namespace evrorio.workspace.bookmark.data
{
    public static class BookmarkSerializer
    {
        public static void Serialize(BookmarkViewModel bookmark)
        {
            var settings = new BookmarkSettings()
            {
                IsSearchRegexEnabled = bookmark.IsSearchRegexEnabled,
                IsSearchTagEnabled = bookmark.IsSearchTagEnabled,
                IsSearchCaseSensitive = bookmark.IsSearchCaseSensitive,
                IsDetailExpanded = bookmark.IsDetailExpanded,
                Datas = BuildData(bookmark).ToArray(),
                ViewSettings = bookmark.LoadedSettings?.ViewSettings,
            };

            // The view fills in its own column and sort settings through the callback before the
            // settings are stored; with no view, the loaded ones are kept.
            Messenger.Default.Send<BookmarkMessages.GetViewSettings>(
                new BookmarkMessages.GetViewSettings(viewSettings => settings.ViewSettings = viewSettings),
                BookmarkTokens.View);

            // If no data store service is registered, nothing is saved.
            ServiceManager.GetInstance<IDataStoreService>()?.Store(settings);
        }
        /// <summary>
        /// The root folder itself is not stored, because BuildTree recreates it, so only its
        /// descendants enter the list.
        /// </summary>
        private static List<BookmarkData> BuildData(BookmarkViewModel bookmark)
        {
            var result = new List<BookmarkData>();

            var root = bookmark.Root.FirstOrDefault() as BookmarkFolderViewModel;
            if(root == null)
                return result;

            foreach (var node in root.Nodes)
	        {
                BuildData(node, result);
	        }

            return result;
        }
        /// <summary>
        /// Pre-order: a node is added before its children, so folder A holding item x yields A,
        /// then x.
        /// </summary>
        private static void BuildData(BookmarkNodeViewModel current, ICollection<BookmarkData> result)
        {
            result.Add(new BookmarkData(current));

            foreach (var child in current.Nodes)
            {
                BuildData(child, result);
            }
        }

        /// <summary>
        /// parameter must be a BookmarkViewModel; any other value, a missing data store or no
        /// stored settings leaves the bookmark unchanged.
        /// </summary>
        public static async Task DeserializeAsync(object parameter, CancellationToken token)
        {
            var bookmark = parameter as BookmarkViewModel;
            if(bookmark == null)
                return;

            var dataStore = ServiceManager.GetInstance<IDataStoreService>();
            if (dataStore == null)
                return;

            var settings = await dataStore.LoadAsync<BookmarkSettings>(BookmarkSettings.Signature);
            if(settings == null)                    
                return;

            // The tree is built on the thread pool; the token only prevents the work if it has not
            // yet started.
            var root = await Task.Run(() => BuildTree(settings.Datas), token);
            if(root == null)
                return;

            bookmark.IsSearchRegexEnabled = settings.IsSearchRegexEnabled;
            bookmark.IsSearchCaseSensitive = settings.IsSearchCaseSensitive;
            bookmark.IsSearchTagEnabled = settings.IsSearchTagEnabled;
            bookmark.IsDetailExpanded = settings.IsDetailExpanded;
            bookmark.LoadedSettings = settings;
            bookmark.SetRoot(root);

            // Listeners receive the settings only after the new tree is in place.
            Messenger.Default.Send(new BookmarkMessages.SettingsLoaded(settings));
        }
        private static BookmarkFolderViewModel BuildTree(BookmarkData[] datas)
        {
            var root = new BookmarkFolderViewModel(AppConfig.Current.FindUiString("Bookmark.Name").Text, null)
            {
                CanRename = false,
                IsExpanded = true,
            };
            if (datas == null) 
                return root;

            // lookup maps each folder location to its folder; dic maps each folder back to its
            // record, so its parent location can be computed.
            var lookup = new Dictionary<string, BookmarkFolderViewModel>();
            var dic = new Dictionary<BookmarkFolderViewModel, BookmarkData>();

            // The root is registered under its own computed location, so records whose parent
            // location equals it attach to the root.
            lookup[BookmarkHelper.MakeLocation(root)] = root;
            dic[root] = new BookmarkData(root);

            foreach (var data in datas)
            {
                if (data.Type == BookmarkNodeType.Folder)
                {
                    // When a folder location repeats, the first record wins and later ones are
                    // skipped.
                    if (!lookup.ContainsKey(data.Location))
                    {
                        var folder = new BookmarkFolderViewModel(GetName(data), null)
                        {
                            TagText = data.TagText,
                            IsExpanded = data.IsExpanded,
                        };
                        lookup[data.Location] = folder;
                        dic[folder] = data;
                    }
                }
            }
            // Folders are linked only after all of them exist, so a child listed before its parent
            // still finds it. A parent location missing from lookup makes the indexer throw
            // KeyNotFoundException, which fails the whole load.
            foreach (var folder in lookup.Values)
            {
                if (folder != root)
                {
                    var id = GetParentLocation(dic[folder]);
                    var parent = lookup[id];
                    if (parent == null)
                        throw new Exception();
                    if (!parent.Add(folder))
                        throw new Exception();
                }
            }

            // Items are attached once the folder tree is complete; an item whose parent location
            // is unknown is dropped without error.
            foreach (var data in datas)
            {
                if (data.Type == BookmarkNodeType.Item)
                {
                    var id = GetParentLocation(data);
                    if (lookup.ContainsKey(id))
                    {
                        var parent = lookup[id];
                        if (parent == null)
                            throw new Exception();
                        var item = new BookmarkItemViewModel(data.Source, GetName(data), parent)
                        {
                            TagText = data.TagText,
                            CreationTime = DateTime.FromBinary(data.CreationTime),
                            LastUsedTime = DateTime.FromBinary(data.LastUsedTime),
                            UseCount = data.UseCount,
                        };
                        if (data.Thumbnail != null)
                        {
                            // Freezing the decoded image lets the UI thread use it, even though it
                            // was created on a worker thread.
                            var bmi = new BitmapImage();
                            bmi.BeginInit();
                            bmi.StreamSource = new MemoryStream(data.Thumbnail.Data);
                            bmi.EndInit();
                            bmi.Freeze();
                            item.Thumbnail = bmi;
                        }
                        if (!parent.Add(item))
                            throw new Exception();
                    }
                }
            }

            return root;
        }

        /// <summary>
        /// Returns the text after the last backslash: "A\B\c" gives "c". A location with no
        /// backslash, or one ending in a backslash, throws.
        /// </summary>
        private static string GetName(BookmarkData data)
        {
            var i = data.Location.LastIndexOf('\\');
            if(i == -1)
                throw new Exception();
            var name = data.Location.Substring(i + 1);
            if (String.IsNullOrWhiteSpace(name))
                throw new Exception();
            return name;
        }
        /// <summary>
        /// Returns the text before the last backslash: "A\B\c" gives "A\B". A location whose only
        /// backslash is its first character throws, because the result is empty.
        /// </summary>
        private static string GetParentLocation(BookmarkData data)
        {
            var i = data.Location.LastIndexOf('\\');
            if (i == -1)
                throw new Exception();
            var name = data.Location.Substring(0, i);
            if (String.IsNullOrWhiteSpace(name))
                throw new Exception();
            return name;
        }
    }
}

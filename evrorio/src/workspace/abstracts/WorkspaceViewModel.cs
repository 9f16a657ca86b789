/*
 * Coordinates a docking workspace made of a fixed set of tool panes (explorer, archive list, item
 * list, cache monitor, bookmarks) and a collection of document view models. It keeps the explorer
 * selection, the item list and the one controlling document in step with each other. Documents are
 * created from item paths and wired to the workspace's handlers, then opened by resolving a path
 * through ExplorerBringer2 before Setup and Load are called. Messenger messages and FileService
 * events for deleted, moved and renamed archives and items close, re-point or reload the affected
 * documents. Layouts are serialized with AvalonDock's XmlLayoutSerializer into files or the data
 * store, alongside per-document settings keyed by a LayoutId string. The IsDocumentOpening,
 * IsLayoutLoading and IsLayoutSaving flags gate drag and drop and the layout commands.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using evrorio.annotations;
using evrorio.baselib.abstracts;
using evrorio.configuration;
using evrorio.corelib.asyncex.command;
using evrorio.corelib.extensions;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.workspace.archive;
using evrorio.workspace.bookmark;
using evrorio.workspace.bookmark.data;
using evrorio.workspace.bookmark.views;
using evrorio.workspace.dock;
using evrorio.workspace.dock.abstracts;
using evrorio.workspace.explorer;
using evrorio.workspace.explorer.messages;
using evrorio.workspace.layout;
using evrorio.workspace.tools;
using evrorio.workspace.viewer;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace evrorio.workspace.abstracts
{
    /// <summary>
    ///     Workspace ViewModel
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        #region [Property: StateMessage]

        /// <summary>
        ///     ステートメッセージ を取得/設定 します。
        /// </summary>
        public string StateMessage
        {
            // Set from MVVM Light assigns the field and raises PropertyChanged only when the new
            // value differs from the stored one.
            get { return _stateMessage; }
            set { Set(ref _stateMessage, value); }
        }

        #endregion

        #region [Property: DockingManager is wait]

        /// <summary>
        ///     ドラッグ&ドロップ操作が可能か否か を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public bool CanDragAndDrop
        {
            // Computed from the three busy flags and has no setter of its own; each flag's private
            // setter raises the change notification for this property whenever that flag actually
            // flips.
            [DebuggerStepThrough]
            get { return !IsDocumentOpening && !IsLayoutLoading && !IsLayoutSaving; }
        }

        #endregion



        #region [Property: Document info]

        /// <summary>
        /// Read through from the active document and null when none is active; SetCurrentControl
        /// and Document_OnPropertyChanged raise its change notification, so bindings refresh when
        /// control moves or when the controlling document's info changes.
        /// </summary>
        public string DocumentInfo
        {
            [DebuggerStepThrough]
            get { return ActiveDocument?.DocumentInfo; }
        }
        private string _stateMessage;
        /// <summary>
        /// The document whose IsControlling flag SetCurrentControl last set to true;
        /// LoadLayoutFromBytes resets it to null before a layout load rebuilds the documents.
        /// </summary>
        private DocumentViewModel _lastControlDocument;
        private bool _isDocumentOpening;
        private DocumentViewModel _activeDocument;

        #endregion

        /// <summary>
        ///     Create instance
        /// </summary>
        [DebuggerStepThrough]
        [ContractAnnotation("=> notnull")]
        protected WorkspaceViewModel()
        {
            // Command collection
            Commands = new CommandCollection(this);

            // Tools
            var explorer = new ExplorerViewModel(this);
            // Order matters only to GetTool, which returns the first pane of a given type. The
            // explorer instance is created first because the archive list receives it as a
            // constructor argument.
            Tools = new ReadOnlyCollection<ToolPaneViewModel>(
                new ToolPaneViewModel[]
                {
                    explorer,
                    new ArchiveListViewModel(this, explorer),
                    new ItemListViewModel(this),
                    new CacheMonitorViewModel(),
                    new BookmarkViewModel(this)
                });
            // The explorer and item list are handed to the static ExplorerBringer2 and
            // ExplorerSearcher helpers. Every open method below resolves paths through
            // ExplorerBringer2, so this wiring must happen before any document is opened.
            ExplorerBringer2.SetExplorer(ExplorerTool);
            ExplorerBringer2.SetItemList(ItemListTool);
            ExplorerSearcher.SetExplorer(ExplorerTool);


            // BeforeSort and Sorted bracket a sort of the item list. Each document whose Archive
            // is the sorted archive gets BeforeRecalculateItemIndex before the sort and
            // RecalculateItemIndex after it; documents on other archives are left untouched.
            ItemListTool.BeforeSort += (s, e) =>
            {
                foreach (var document in Documents)
                {
                    if (document.Archive == e.Archive)
                        document.BeforeRecalculateItemIndex();
                }
            };

            ItemListTool.Sorted += (s, e) =>
            {
                foreach (var document in Documents)
                {
                    if (document.Archive == e.Archive)
                        document.RecalculateItemIndex();
                }
            };
            // Whenever the explorer selection changes, the item list switches to that archive,
            // drops its selected item and sorts with false. The same three steps recur throughout
            // this class to resynchronize the list.
            ExplorerTool.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ExplorerTool.SelectedArchive))
                {
                    ItemListTool.Archive = ExplorerTool.SelectedArchive;
                    ItemListTool.SelectedItem = null;
                    ItemListTool.Commands.ExecuteSort(false);
                }
            };

            // Documents
            Documents = new ObservableCollection<DocumentViewModel>();

            // Message
            MessengerInstance.Register<ArchiveMessages.CanClose>(this, message =>
            {
                // An archive may close only if no open document references it. With no documents
                // at all, All returns true and closing is allowed.
                var result = Documents.All(x => x.Archive != message.Archive);
                message.Execute(result);
            });

            MessengerInstance.Register<ArchiveMessages.FileArchiveChildrenUpdated>(this, message =>
            {
                // The children of an archive changed. The item list is refreshed only when that
                // archive is the one currently selected in the explorer.
                if (message.Content == ExplorerTool.SelectedArchive)
                {
                    ItemListTool.Archive = message.Content;
                    ItemListTool.SelectedItem = null;
                    ItemListTool.Commands.ExecuteSort(false);
                }
            });
            MessengerInstance.Register<ExplorerViewModel.Messages.ArchiveDeleted>(this, message =>
            {
                // An archive was deleted through the explorer. Its own documents and any documents
                // on archives below it are dealt with, and the item list moves to the replacement
                // archive.
                string oldLocation = message.DeletedArchive.Model.MakeLocation();
                // Only paths going on past a separator are nested; a drive root already ends in one.
                string oldPrefix = oldLocation.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Example: deleting C:\a\b gives the prefix C:\a\b\. A document on C:\a\b\c
                // becomes C:\a\b\c\ and is closed, while one on C:\a\bc becomes C:\a\bc\ and is
                // kept. The loop runs over a copy because closing may change Documents.
                foreach (DocumentViewModel document in Documents.ToArray())
                {
                    // The deleted archive's own documents are closed when there is no replacement,
                    // otherwise re-pointed to it with Setup. Documents on nested archives are
                    // closed in either case.
                    if (document.Archive == message.DeletedArchive)
                        if (message.NewSelectedArchive == null)
                            document.CloseCommand.Execute(null);
                        else
                            document.Setup(message.NewSelectedArchive);
                    else if (document.Archive != null && (document.Archive.Model.MakeLocation() + Path.DirectorySeparatorChar).StartsWith(oldPrefix))
                        document.CloseCommand.Execute(null);
                }

                // The item list follows the replacement archive, which is null when the message
                // carries no replacement.
                if (ItemListTool.Archive == message.DeletedArchive)
                {
                    ItemListTool.Archive = message.NewSelectedArchive;
                    ItemListTool.SelectedItem = null;
                    ItemListTool.Commands.ExecuteSort(false);
                }
            });
            MessengerInstance.Register<ArchiveMessages.ArchiveMoved>(this, message =>
            {
                // Restore selected state.
                message.MovedArchive.IsSelected = false;
                // After a move, an index of -1 reselects the old parent itself; any other value
                // selects the subarchive at that index under the old parent.
                if (message.OldSelectSubarchiveIndex == -1)
                    message.OldParent.IsSelected = true;
                else
                    message.OldParent.Subarchives[message.OldSelectSubarchiveIndex].IsSelected = true;
            });
            // Drops reported by a document view go through the same FileDropped command as the
            // open-file dialog, with the dropped files and the target document packed together as
            // one parameter.
            MessengerInstance.Register<DocumentMessages.FileDropped>(this, message =>
            {
                Commands.FileDropped.Execute(new CommandParameterPack(message.Files, message.Document));
            });

            // The new-layout dialog submits a name plus snapshot images, which are stored with the
            // current dock layout in the data store.
            MessengerInstance.Register<NewLayoutDialogMessages.Submit>(
                this,
                message => { SaveLayoutToDataStore(message.Name, message.Snapshots); });

            MessengerInstance.Register<LayoutManagerDialogMessages.LoadRequest>(
                this,
                message => { LoadLayout(message.Layout, message.LayoutData); });

            MessengerInstance.Register<LayoutManagerDialogMessages.Deleted>(
                this,
                message =>
                {
                    // The id must match the one SaveLayoutToDataStore builds (Mode Layout plus the
                    // name), so that ToString yields the same key, for example <Layout>-<work>,
                    // under which the documents saved their settings.
                    var layoutId = new LayoutId
                    {
                        Mode = LoadLayoutMode.Layout,
                        Name = message.Layout.Name
                    };

                    PictureDocumentViewModel.SettingsCleanupHelper
                                            .CleanupFromLayout(layoutId.ToString(), message.LayoutData.Data);
                });
            // File service events are subscribed last, once the tools and Documents exist, because
            // the handlers use both. Cleanup unsubscribes them again.
            SetupFileService();
        }

        #region [Property: Tools]

        /// <summary>
        ///     ツールウインドウのコレクション を取得します。
        /// </summary>
        public ReadOnlyCollection<ToolPaneViewModel> Tools { get; }

        /// <summary>
        ///     エクスプローラツールウインドウ を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public ExplorerViewModel ExplorerTool
        {
            [DebuggerStepThrough]
            [CanBeNull]
            get { return GetTool<ExplorerViewModel>(); }
        }

        /// <summary>
        ///     アーカイブリストツールウインドウ を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public ArchiveListViewModel ArchiveListTool
        {
            [DebuggerStepThrough]
            [CanBeNull]
            get { return GetTool<ArchiveListViewModel>(); }
        }

        /// <summary>
        ///     アイテムリストツールウインドウ を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public ItemListViewModel ItemListTool
        {
            [DebuggerStepThrough]
            [CanBeNull]
            get { return GetTool<ItemListViewModel>(); }
        }

        /// <summary>
        ///     キャッシュモニタツールウインドウ を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public CacheMonitorViewModel CacheMonitorTool
        {
            [DebuggerStepThrough]
            [CanBeNull]
            get { return GetTool<CacheMonitorViewModel>(); }
        }

        /// <summary>
        ///     ブックマークツールウインドウ を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public BookmarkViewModel BookmarkTool
        {
            [DebuggerStepThrough]
            [CanBeNull]
            get { return GetTool<BookmarkViewModel>(); }
        }

        [CanBeNull]
        [DebuggerStepThrough]
        private TTool GetTool<TTool>()
            where TTool : ToolPaneViewModel
        {
            // Linear search over the fixed Tools list. Returns null if no pane of that type was
            // registered.
            return Tools.OfType<TTool>().FirstOrDefault();
        }

        #endregion

        #region [Property: IsDocumentOpening]

        /// <summary>
        ///     ドキュメントオープン処理中か否か を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public bool IsDocumentOpening
        {
            [DebuggerStepThrough]
            get { return _isDocumentOpening; }
            private set
            {
                // Set returns true only on an actual change, so CanDragAndDrop is re-announced
                // only when the opening state flips.
                if (Set(ref _isDocumentOpening, value))
                    RaisePropertyChanged(nameof(CanDragAndDrop));
            }
        }

        #endregion

        #region [Property: Document collection]

        /// <summary>
        ///     ドキュメントのコレクション を取得します。
        /// </summary>
        public ObservableCollection<DocumentViewModel> Documents { get; }

        #endregion

        #region [Property: Current active document]

        /// <summary>
        ///     アクティブドキュメント を取得します。
        ///     This property is observable by <see cref="ViewModelBase.PropertyChanged" /> event.
        /// </summary>
        public DocumentViewModel ActiveDocument
        {
            [DebuggerStepThrough]
            get { return _activeDocument; }
            set
            {
                // A real change to a document that has an archive triggers a full sync: the
                // document takes control, the archive is selected and brought into view in the
                // explorer, and the item list points at the document's current item before
                // sorting. A change to a document without an archive only stores the value.
                if (Set(ref _activeDocument, value))
                {
                    if (ActiveDocument?.Archive != null)
                    {
                        ActiveDocument.Archive.IsSelected = true;
                        SetCurrentControl(ActiveDocument);
                        ExplorerTool.SelectedArchive = ActiveDocument.Archive;

                        // 可能であれば、エクスプローラ上での表示を行う。
                        MessengerInstance.Send(
                            new ExplorerMessages.BringIntoViewRequest(ActiveDocument.Archive),
                            ExplorerTokens.ExplorerView);

                        ItemListTool.Archive = ActiveDocument.Archive;
                        ItemListTool.SelectedItem = ActiveDocument.CurrentItem;

                        ItemListTool.Commands.ExecuteSort(false);
                    }
                }
                // ドキュメントがアーカイブに対応付けされているか?
                else if (ActiveDocument != null && ActiveDocument == value && ActiveDocument.IsControlling)
                {
                    // NOTE: 複数のドキュメントファイルを開く場合、複数回の通知を抑制するため、
                    // アイテムリスト通知は、アーカイブが発行する Messenger のメッセージを受け取る形とする。

                    // アクティブドキュメントとして参照された場合, ドキュメントに対応付けされているアーカイブを
                    // エクスプローラ上で選択状態にする。
                    if (ActiveDocument.Archive != null)
                        ActiveDocument.Archive.IsSelected = true;

                    // Reassigning the already active, controlling document skips the item list, as
                    // the note above says. It only reselects the document's archive in the
                    // explorer. Archive may be null here, in which case null is assigned to
                    // SelectedArchive.
                    ExplorerTool.SelectedArchive = ActiveDocument.Archive;

                    // 可能であれば、エクスプローラ上での表示を行う。
                    MessengerInstance.Send(
                        new ExplorerMessages.BringIntoViewRequest(ActiveDocument.Archive),
                        ExplorerTokens.ExplorerView);
                }
            }
        }

        // Archiveが参照しているドキュメントのカウント
        [Pure]
        public int GetArchiveReferencedDocumentCount(ArchiveViewModel archive)
        {
            // Counts the open documents whose Archive equals the argument under ==. A null
            // argument returns 0 without scanning.
            if (archive == null)
                return 0;

            var cnt = 0;
            foreach (DocumentViewModel document in Documents)
            {
                if (archive == document.Archive)
                    cnt++;
            }

            return cnt;
        }

        #endregion

        /// <summary>
        ///     <see cref="target" /> にドロップされたファイルの置き換え処理を非同期で開始する。
        ///     アーカイブのオープンに失敗したファイルは、ツール上から削除する。<br />
        ///     <see cref="target" /> が非<see langword="null" /> の場合、オーバーレイするように処理する。<br />
        ///     状態の遷移は、<see cref="IsDocumentOpening" />で通知される。
        /// </summary>
        /// <param name="file">対象ファイル</param>
        /// <param name="target">オーバーレイするドキュメント(Viewが把握できている必要がある)</param>
        /// <returns></returns>
        [NotNull]
        [ItemNotNull]
        [PublicAPI]
        [DebuggerHidden]
        private async Task OpenDocumentAsync(
            [NotNull] FileInfo file,
            [CanBeNull]
            DocumentViewModel target = null)
        {
            #region Preparation for body

            // Started without being awaited. It keeps IsDocumentOpening true until the FileDropped
            // execution that called this method has completed.
            Task notifyTask = CreateDocumentOpeningNotificationTask();

            #endregion

            // Resolves the file path to an archive and item in the explorer. A null result means
            // the path could not be found; the user sees an error dialog and nothing else changes.
            var bringResult = await ExplorerBringer2.BringIntoMoveAsync(file.FullName, true);
            if (bringResult == null)
            {
                AppConfig.Current.ShowErrorDialog("DialogMessage.ItemNotFound", file.FullName);
                return;
            }

            ExplorerTool.SelectedArchive = bringResult.Archive;
            ItemListTool.Archive = bringResult.Archive;
            ItemListTool.SelectedItem = bringResult.SelectItem;
            MessengerInstance.Send(
                new ExplorerMessages.BringIntoViewRequest(bringResult.Archive),
                ExplorerTokens.ExplorerView);

            // A drop target document is reused as is. Without one, a new document is created, but
            // only when the path resolved to an item.
            DocumentViewModel document = target;
            if (document == null && bringResult.SelectItem != null)
            {
                string item = bringResult.SelectItem.Model.MakeLocation();
                document = CreateDocument(item);
            }

            // CreateDocument returns null for item types it does not handle, and a target is left
            // alone when no item was resolved. In either case nothing is loaded.
            if (document != null && bringResult.SelectItem != null)
            {
                document.Setup(bringResult.Archive, bringResult.SelectItemIndex);
                document.IsSelected = true;
                document.IsActive = true;
                document.Load();
            }
        }

        #region [Method: SetCurrentControl]

        /// <summary>
        /// Moves the controlling flag from the previous document to newDocument and reports whether
        /// anything changed; callers use the result to decide whether the explorer and item list
        /// need resyncing. Example: two calls in a row with the same document return true and then
        /// false.
        /// </summary>
        private bool SetCurrentControl([NotNull] DocumentViewModel newDocument)
        {
            if (_lastControlDocument == newDocument)
                return false;

            if (_lastControlDocument != null)
                _lastControlDocument.IsControlling = false;

            newDocument.IsControlling = true;
            _lastControlDocument = newDocument;
            RaisePropertyChanged(nameof(DocumentInfo));
            return true;
        }

        #endregion

        #region [Method: Open document notification task external/internal]

        /// <summary>
        ///     作成したタスクを <see cref="IsDocumentOpening" /> プロパティによりバインディングします.
        /// </summary>
        /// <returns></returns>
        private async Task CreateDocumentOpeningNotificationTask()
        {
            // The finally block clears the flag even if the await throws, so drag and drop and the
            // layout commands become available again.
            try
            {
                IsDocumentOpening = true;
                await Commands.FileDropped.SafeExecutionCompletion();
            }
            finally
            {
                IsDocumentOpening = false;
            }
        }

        #endregion

        // アーカイブからドキュメントを開くように要求する。
        [PublicAPI]
        public async Task OpenDocumentFromArchiveAsync(
            [NotNull] ArchiveViewModel archive,
            bool openInControllingDocument,
            bool forceBring = false)
        {
            if (forceBring)
            {
                // 状態がおかしくなるケースが見つかっているので保険として外部から設定されている際は強制的に再読する。
                ExplorerTool.SelectedArchive = null;
            }

            ExplorerTool.SelectedArchive = archive;
            // Only file-type archives are expanded here; archives of other types fall through the
            // switch unchanged.
            switch (archive.Type)
            {
                case ArchiveType.File:
                {
                    archive.IsExpanded = true;
                    break;
                }
            }

            // アーカイブのアイテム取得完了待ち
            await archive.Children.TaskCompletion;
            // The item list is assigned only after the archive's children task has completed.
            ItemListTool.Archive = archive;

            // An empty archive opens no document, but the explorer and item list already show it.
            if (archive.Items.Count == 0)
                return;

            // Awaiting the Sort command's execution means the item taken below is read only after
            // the sort has finished.
            ItemListTool.Commands.ExecuteSort(true);

            // ソート完了待ち
            await ItemListTool.Commands.Sort.Execution.TaskCompletion;

            ArchiveItemViewModel item = archive.Items.FirstOrDefault();
            if (item == null)
                return;

            // The item is opened at index 0, the position it was taken from in archive.Items.
            OpenDocumentFromItem(archive, item, 0, openInControllingDocument);
        }

        public void OpenDocumentFromItem(
            [NotNull] ArchiveViewModel archive,
            [NotNull] ArchiveItemViewModel item,
            int itemIndex,
            bool openInControllingDocument)
        {
            archive.IsSelected = true;
            ExplorerTool.SelectedArchive = archive;
            ItemListTool.Archive = archive;

            // With openInControllingDocument, the controlling document is re-pointed instead of
            // creating a new one. If no document is controlling, control falls through to creating
            // a new document.
            if (openInControllingDocument)
            {
                // ドキュメントに対応付けされているアーカイブ上に、指定されたアイテムが存在しなければ、要求を破棄する。
                DocumentViewModel document = Documents.FirstOrDefault(x => x.IsControlling);
                if (document != null)
                {
                    document.Archive = archive;
                    // Setting -1 first makes the next assignment a change, even when itemIndex
                    // already equals the current index.
                    document.CurrentItemIndex = -1;
                    document.CurrentItemIndex = itemIndex;
                    document.IsSelected = true;
                    document.IsActive = true;
                    document.Load();
                    // The item list selection is taken from the document after its index changes,
                    // not from the item argument.
                    ItemListTool.SelectedItem = document.CurrentItem;
                    return;
                }
            }

            // A new document is added only when CreateDocument supports the item's type. Otherwise
            // null comes back, and the request ends with the explorer and item list already moved.
            DocumentViewModel newDocument = CreateDocument(item.Model.MakeLocation());

            if (newDocument != null)
            {
                newDocument.Setup(archive, itemIndex);
                newDocument.IsSelected = true;
                newDocument.IsActive = true;
                newDocument.Load();
            }
        }

        [PublicAPI]
        [NotNull]
        [ItemCanBeNull]
        [DebuggerHidden]
        public async Task<Exception> OpenDocumentAsync([NotNull] string source, bool openInControllingDocument, bool showErrorDialog = false)
        {
            var bringResult = await ExplorerBringer2.BringIntoMoveAsync(source, true);

            // Failures are returned rather than thrown. The result is a FileNotFoundException
            // carrying the localized message (null text if the UI string is missing) and the
            // source path, or null on success.
            if (bringResult == null)
            {
                if (showErrorDialog)
                    AppConfig.Current.ShowErrorDialog("DialogMessage.ItemNotFound", source);

                return new FileNotFoundException(AppConfig.Current.FindUiString("DialogMessage.ItemNotFound")?.Text, source);
            }

            ArchiveViewModel archive = bringResult.Archive;
            ArchiveItemViewModel selectItem = bringResult.SelectItem;
            int selectItemIndex = bringResult.SelectItemIndex;

            // An index of -1 means the source resolved to an archive rather than an item, so the
            // archive's first item is opened once the archive has loaded and been sorted.
            if (selectItemIndex == -1)
                await OpenDocumentFromArchiveAsync(archive, openInControllingDocument);
            else
                OpenDocumentFromItem(archive, selectItem, selectItemIndex, openInControllingDocument);

            return null;
        }

        #region [Method: CreateDocument]

        public DocumentViewModel CreateDocument(
            [NotNull] string item,
            [CanBeNull] DocumentId? did = default(DocumentId?))
        {
            DocumentViewModel newDocumentViewModel = null;
            // The document type is chosen from the file extension through ArchiveHelper. Only
            // Picture maps to a view model, so any other extension returns null without touching
            // Documents.
            ArchiveItemType type = ArchiveHelper.GetItemType(Path.GetExtension(item));
            switch (type)
            {
                case ArchiveItemType.Picture:
                {
                    newDocumentViewModel = new PictureDocumentViewModel(this);
                    break;
                }
            }

            if (newDocumentViewModel != null)
            {
                // The three handlers attached here are the ones CloseDocument detaches, so both
                // places must change together.
                newDocumentViewModel.PropertyChanged += Document_OnPropertyChanged;
                newDocumentViewModel.SetControlRequired += Document_OnSetControlRequired;
                newDocumentViewModel.LoadFailed += Document_OnLoadFailed;
                Documents.Add(newDocumentViewModel);
            }

            return newDocumentViewModel;
        }

        private void Document_OnLoadFailed(object sender, DocumentViewModel.LoadFailedEventArgs e)
        {
            // 存在しないファイルとして扱う
            ArchiveViewModel parent = e.Item.Parent;
            // The failing item is removed from its parent archive, and every document on that
            // archive has its index clamped to the new last index. Example: removing one of 3
            // items leaves Count 2, so an index of 2 becomes 1; removing the only item gives -1.
            parent.Items.Remove(e.Item);

            foreach (DocumentViewModel document in Documents)
            {
                if (document.Archive == parent)
                    document.CurrentItemIndex = Math.Min(document.CurrentItemIndex, parent.Items.Count - 1);
            }
        }

        private void Document_OnSetControlRequired(object sender, EventArgs e)
        {
            var document = (DocumentViewModel) sender;
            // Resyncs only when control actually moved; if the document already controls,
            // SetCurrentControl returns false and nothing else happens. Setting ActiveDocument may
            // itself resync, and the steps after it cover the case where the document was already
            // active.
            if (SetCurrentControl(document))
            {
                document.IsSelected = true;

                ActiveDocument = document;
                ExplorerTool.SelectedArchive = document.Archive;

                ItemListTool.Archive = document.Archive;
                ItemListTool.SelectedItem = document.CurrentItem;
                ItemListTool.Commands.ExecuteSort(false);
            }
        }

        private void Document_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var document = sender as DocumentViewModel;
            if (document == null)
                return;

            // A CurrentItem change from a document that cannot load is ignored. Otherwise the
            // document takes control if it did not already hold it, and in every case the item
            // list selection follows the new item and the list is sorted.
            if (e.PropertyName == nameof(document.CurrentItem))
            {
                if (!document.CanLoad)
                    return;

                if (SetCurrentControl(document))
                {
                    document.IsSelected = true;

                    ActiveDocument = document;
                    ExplorerTool.SelectedArchive = document.Archive;

                    ItemListTool.Archive = document.Archive;
                }

                ItemListTool.SelectedItem = document.CurrentItem;
                ItemListTool.Commands.ExecuteSort(false);
            }
            else if (e.PropertyName == nameof(DocumentInfo))
            {
                // The document's DocumentInfo change is forwarded as the workspace's own
                // DocumentInfo, but only from the controlling document. nameof yields the same
                // property name string on both types.
                if (document.IsControlling)
                    RaisePropertyChanged(nameof(DocumentInfo));
            }
        }

        #endregion

        #region [Method: CloseDocument]

        public void CloseDocument([NotNull] DocumentViewModel document)
        {
            // DocumentClosing is sent while the document is still wired and still in Documents.
            // The handlers are then detached before Cleanup, so events raised during or after
            // cleanup no longer reach the workspace.
            MessengerInstance.Send(new WorkspaceMessages.DocumentClosing(document));

            document.LoadFailed -= Document_OnLoadFailed;
            document.SetControlRequired -= Document_OnSetControlRequired;
            document.PropertyChanged -= Document_OnPropertyChanged;
            document.Cleanup();
            Documents.Remove(document);
        }

        #endregion

        #region [Property: IsLayoutLoading]

        public bool IsLayoutLoading
        {
            [DebuggerStepThrough]
            get { return _isLayoutLoading; }
            private set
            {
                if (Set(ref _isLayoutLoading, value))
                    RaisePropertyChanged(nameof(CanDragAndDrop));
            }
        }
        #endregion

        #region [Property: IsLayoutSaving]

        public bool IsLayoutSaving
        {
            [DebuggerStepThrough]
            get { return _isLayoutSaving; }
            private set
            {
                if (Set(ref _isLayoutSaving, value))
                    RaisePropertyChanged(nameof(CanDragAndDrop));
            }
        }
        #endregion

        #region [Method: Make layout directory]

        /// <summary>
        /// アプリケーションデータ保存領域中のレイアウトデータ保存ディレクトリのパスを返します。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [ContractAnnotation("name : notnull => notnull;name : null => null")]
        [Pure]
        private string MakeLayoutFileLocation([NotNull] string name)
        {
            // Example: the name quick gives AppInfo.Path\data\quick.layout. The name is used
            // without escaping, so it has to be a valid file name.
            return Path.Combine(AppInfo.Path, "data",   $"{name}.layout");
        }

        #endregion

        #region [Method: Get DockingManager - Send message to DockManagerView]

        private DockingManager GetDockingManager()
        {
            DockingManager result = null;
            // MVVM Light's Send delivers synchronously, so a registered view answers through the
            // callback before Send returns. With no recipient, the result stays null and every
            // caller throws InvalidOperationException.
            MessengerInstance.Send(
                new WorkspaceMessages.GetDockingManager(dockingManager =>
                {
                    result = dockingManager;
                }));

            return result;
        }

        #endregion

        #region [Method: Save Layout]

        private void SaveLayoutToDataStore(
            [NotNull] string name,
            [NotNull] IReadOnlyCollection<byte[]> snapshots,
            UIOption option = UIOption.AllDialogs)
        {
            #region Input argument validation

            // A missing DockingManager or data store service throws before the busy flag is
            // touched. A save already in progress returns silently instead.
            DockingManager dockingManager = GetDockingManager();
            if (dockingManager == null)
                throw new InvalidOperationException("Not found 'DockingManager'");

            IDataStoreService service = ServiceManager.GetInstance<IDataStoreService>();
            if (service == null)
                throw new InvalidOperationException("Not found 'IDataStoreService'");

            if (IsLayoutSaving)
                return;

            // Success is shown only with UIOption.AllDialogs, an enum from
            // Microsoft.VisualBasic.FileIO. Errors are shown regardless of the option.
            Action showSuccess = () =>
            {
                if (option == UIOption.AllDialogs)
                    AppConfig.Current.ShowInformationDialog("DialogMessage.SaveSucceeded", name);
            };

            Action showError = () => { AppConfig.Current.ShowErrorDialog("DialogMessage.SaveFailed", name); };

            #endregion

            try
            {
                IsLayoutSaving = true;

                // Identity string.
                var layoutId = new LayoutId
                {
                    Mode = LoadLayoutMode.Layout,
                    Name = name
                };

                // Document layout. 
                var layoutSerializer = new XmlLayoutSerializer(dockingManager);
                using (var ms = new MemoryStream())
                {
                    // The dock layout is serialized into memory first. Each document then saves
                    // its settings under the layout id, for example <Layout>-<work>, which
                    // LoadLayout later passes to LoadSettings through _currentLoadLid.
                    layoutSerializer.Serialize(ms);

                    // この時点で各ドキュメントの設定をとるようにしたので、ファイルの保存処理時には
                    // 設定保存操作は行わない。
                    foreach (DocumentViewModel document in Documents)
                        document.SaveSettings(layoutId.ToString());

                    // CreationTime is local time, and the snapshots are copied into a new list.
                    var layout = new Layout
                    {
                        Name = name,
                        CreationTime = DateTime.Now,
                        Snapshots = new List<byte[]>(snapshots)
                    };
                    var data = ms.ToArray();

                    // layout を先にストアする。data のストアが失敗した場合は、
                    // layout を削除する（ロールバック)。
                    // The fault continuations hang off the store tasks, which are the ones that fault.
                    var layoutStored = service.StoreAsync(layout);
                    // The layout data, stored under Id set to the name, is attempted only after
                    // the layout record has stored successfully. If the data store fails, the
                    // layout record is deleted and an error is shown; if it succeeds, the success
                    // dialog appears.
                    layoutStored
                        .ContinueWith(_ =>
                        {
                            var layoutData = new LayoutData
                            {
                                Data = data,
                                Id = name
                            };

                            var dataStored = service.StoreAsync(layoutData);
                            dataStored.ContinueWith(__ => { showSuccess(); }, TaskContinuationOptions.OnlyOnRanToCompletion);
                            dataStored
                                .ContinueWith(
                                    d =>
                                    {
                                        service.Delete(layout);
                                        showError();
                                    },
                                    TaskContinuationOptions.OnlyOnFaulted);
                        }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    // If the layout record itself fails to store, an error is shown and the data
                    // is never attempted.
                    layoutStored.ContinueWith(d => { showError(); }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception e)
            {
                // Synchronous failures, such as serialization errors, are logged when a logger
                // service exists and are then shown. The busy flag is reset in finally either way.
                ServiceManager.GetInstance<ILoggerService>()?.LogError(e.Message);
                showError();
            }
            finally
            {
                IsLayoutSaving = false;
            }
        }

        private void SaveLayoutToFile([NotNull] string name, bool showDialog = true)
        {
            #region Input argument validation.

            // Unlike the data store save, this path needs no service, only the DockingManager.
            DockingManager dockingManager = GetDockingManager();
            if (dockingManager == null)
                throw new InvalidOperationException("Not found 'DockingManager'");


            if (IsLayoutSaving)
                return;

            #endregion

            try
            {
                IsLayoutSaving = true;

                // Identity string.
                var layoutId = new LayoutId
                {
                    Mode = LoadLayoutMode.File,
                    Name = name
                };

                // Settings previously saved under this file's layout id, for example
                // <File>-<quick>, are cleaned up using the existing file before it is overwritten.
                string layoutFileAbsLocation = MakeLayoutFileLocation(name);
                PictureDocumentViewModel.SettingsCleanupHelper
                                        .CleanupFromFile(layoutId.ToString(), layoutFileAbsLocation);

                // Document layout. 
                var layoutSerializer = new XmlLayoutSerializer(dockingManager);
                using (var ms = new MemoryStream())
                {
                    layoutSerializer.Serialize(ms);

                    // Store to file.
                    ms.Position = 0;
                    // The memory stream is rewound because Serialize leaves it positioned after
                    // the written data and CopyTo copies from the current position.
                    // FileMode.Create replaces any existing file.
                    using (var fs = new FileStream(layoutFileAbsLocation, FileMode.Create))
                        ms.CopyTo(fs);
                }

                // Document settings are saved only after the file write, so a failed write skips
                // them and goes straight to the error dialog.
                foreach (DocumentViewModel document in Documents)
                    document.SaveSettings(layoutId.ToString());

                // Notify Save dialog.
                if (showDialog)
                    AppConfig.Current.ShowInformationDialog("DialogMessage.SaveSucceeded", name);
            }
            catch (Exception exception)
            {
                // The error dialog receives the layout name joined to the exception message.
                string message = name + " " + exception.Message;
                AppConfig.Current.ShowErrorDialog("DialogMessage.SaveFailed", message);
            }
            finally
            {
                IsLayoutSaving = false;
            }
        }

        #endregion

        #region [Method: Load Layout]

        private void LoadLayoutFromFile([NotNull] string name)
        {
            #region Input argument validation

            // A missing file or a load already in progress returns silently; only a missing
            // DockingManager throws.
            DockingManager dockingManager = GetDockingManager();
            if (dockingManager == null)
                throw new InvalidOperationException("Not found 'DockingManager'");

            string layoutFileAbsLocation = MakeLayoutFileLocation(name);
            if (!File.Exists(layoutFileAbsLocation))
                return;

            if (IsLayoutLoading)
                return;

            #endregion

            try
            {
                IsLayoutLoading = true;

                // Identity string.
                _currentLoadLid = new LayoutId
                {
                    Mode = LoadLayoutMode.File,
                    Name = name
                };

                // _currentLoadLid is set before deserializing because MatchLayoutContentAsync
                // reads it to load each document's settings. Exceptions from reading or
                // deserializing propagate: finally only clears the flag, and the completion dialog
                // is skipped.
                LoadLayoutFromBytes(dockingManager, File.ReadAllBytes(layoutFileAbsLocation));
                AppConfig.Current.ShowInformationDialog("DialogMessage.LoadCompleted", name);
            }
            finally
            {
                IsLayoutLoading = false;
            }
        }

        private void LoadLayout([NotNull] Layout layout, [NotNull] LayoutData layoutData)
        {
            // Loads a layout chosen in the layout manager from its LayoutData bytes. It uses the
            // same guards as LoadLayoutFromFile, but the id has Mode Layout.
            DockingManager dockingManager = GetDockingManager();
            if (dockingManager == null)
                throw new InvalidOperationException("Not found 'DockingManager'");

            if (IsLayoutLoading)
                return;

            try
            {
                IsLayoutLoading = true;
                _currentLoadLid = new LayoutId
                {
                    Mode = LoadLayoutMode.Layout,
                    Name = layout.Name
                };

                LoadLayoutFromBytes(dockingManager, layoutData.Data);
                AppConfig.Current.ShowInformationDialog("DialogMessage.LoadCompleted", layout.Name);
            }
            finally
            {
                IsLayoutLoading = false;
            }
        }

        public void LoadAutoLayout()
        {
            // Reads back the layout that Cleanup writes under the auto name. When that file does
            // not exist, nothing happens.
            string layoutFileAbsLocation = MakeLayoutFileLocation(LAYOUT_AUTO_FILE_NAME);
            if (File.Exists(layoutFileAbsLocation))
                LoadLayoutFromFile(LAYOUT_AUTO_FILE_NAME);
        }

        private void LoadLayoutFromBytes([NotNull] DockingManager dockingManager, [NotNull] byte[] bytes)
        {
            // Every document is closed, working from a copy of the collection, before
            // deserializing, because the serialization callback recreates document content from
            // the layout.
            foreach (DocumentViewModel document in Documents.ToArray())
                document.CloseCommand.Execute(null);

            // 状態初期化
            _lastControlDocument = null;

            // 再構築
            var layoutSerializer = new XmlLayoutSerializer(dockingManager);
            try
            {
                // The callback is attached only for this one Deserialize call and is removed in
                // finally, even if deserialization throws.
                layoutSerializer.LayoutSerializationCallback += MatchLayoutContentAsync;
                using (var ms = new MemoryStream(bytes))
                    layoutSerializer.Deserialize(ms);
            }
            finally
            {
                layoutSerializer.LayoutSerializationCallback -= MatchLayoutContentAsync;
            }
        }

        private async void MatchLayoutContentAsync(object o, LayoutSerializationCallbackEventArgs e)
        {
            // ContentId links a saved layout element to live content. Tool panes match by their
            // own ContentId; document ids encode an item path that DocumentId.TryParseItem
            // extracts.
            string id = e.Model.ContentId;

            if (e.Model is LayoutAnchorable)
            {
                foreach (ToolPaneViewModel toolWindow in Tools)
                {
                    if (toolWindow.ContentId != id)
                        continue;

                    e.Content = toolWindow;
                    return;
                }

                // 存在しないツールウインドウのため、無視する。
                e.Cancel = true;
            }
            else if (e.Model is LayoutDocument)
            {
                string item;
                // An id that does not parse leaves the event arguments untouched and returns.
                if (!DocumentId.TryParseItem(id, out item))
                    return;

                DocumentViewModel newDocument = CreateDocument(item);
                if (newDocument != null)
                {
                    // Settings are loaded before setup, using the current load id together with
                    // this element's ContentId.
                    newDocument.LoadSettings(_currentLoadLid.ToString(), id);
                    e.Content = newDocument;
                    // Only selected or active elements load their data immediately, and only the
                    // last focused, docked document takes control. If the item can no longer be
                    // found, the document is closed and the layout element is cancelled.
                    if (!await SetupDocumentAsync(newDocument, item, e.Model.IsSelected || e.Model.IsActive, e.Model.IsLastFocusedDocument && !e.Model.IsFloating))
                    {
                        CloseDocument(newDocument);
                        newDocument = null;
                    }
                }

                e.Cancel = newDocument == null;
            }
        }

        [PublicAPI]
        [DebuggerHidden]
        private async Task<bool> SetupDocumentAsync(
            [NotNull] DocumentViewModel document,
            [NotNull] string item,
            bool initialDataLoad,
            bool isLastFocused)
        {
            // A missing item shows an information dialog, not an error, and returns false so the
            // caller discards the document.
            var bringResult = await ExplorerBringer2.BringIntoMoveAsync(item, false);
            if (bringResult == null)
            {
                AppConfig.Current.ShowInformationDialog("DialogMessage.ItemNotFound", item);
                return false;
            }

            document.Setup(bringResult.Archive, bringResult.SelectItemIndex);
            if (initialDataLoad)
                document.Load();

            if (isLastFocused)
            {
                // Control is assigned directly instead of through SetCurrentControl;
                // LoadLayoutFromBytes cleared _lastControlDocument before deserialization began.
                _lastControlDocument = document;
                document.IsControlling = true;
                document.Archive.IsSelected = true;

                ExplorerTool.SelectedArchive = document.Archive;
                // 可能であれば、エクスプローラ上での表示を行う。
                MessengerInstance.Send(
                    new ExplorerMessages.BringIntoViewRequest(document.Archive),
                    ExplorerTokens.ExplorerView);
                ItemListTool.Archive = document.Archive;
                ItemListTool.SelectedItem = document.CurrentItem;
            }
            return true;
        }
        #endregion

        #region [Method: OpenBookmarkNewDialog]

        public void OpenBookmarkNewDialog(ArchiveViewModel archive)
        {
            if (archive?.Model == null)
                return;

            // The archive is marked as bookmarked only when the dialog returns true; false or null
            // leaves it unchanged.
            if (OpenBookmarkNewDialog(archive.Model.MakeLocation()) == true)
                archive.UpdateIsBookmarked(true);
        }

        public async void OpenBookmarkNewDialog(ArchiveItemViewModel item)
        {
            if (item?.Model == null)
                return;

            string source = item.Model.MakeLocation();

            // Example: a parent DisplayName of C:\pics and an item 001.jpg give C:pics[001.jpg],
            // since every backslash is removed from the parent part.
            var name = item.Parent.DisplayName.Replace("\\", string.Empty);
            name = name + "[" + item.Name + "]";

            BitmapSource thumbnail = null;
            // A thumbnail is made only for picture items; other items are bookmarked without one.
            if (item.Type == ArchiveItemType.Picture)
                thumbnail = await BookmarkThumbnail.CreateThumbnail(item);

            if (OpenBookmarkNewDialog(source, name, thumbnail) == true)
                item.UpdateIsBookmarked(true);
        }

        /// <summary>
        /// Shared by both public overloads. It passes BookmarkTool, the source, the name and the
        /// thumbnail to the dialog and returns the dialog's result.
        /// </summary>
        [DebuggerStepThrough]
        private bool? OpenBookmarkNewDialog(
            [CanBeNull] string source,
            [CanBeNull] string name = null,
            [CanBeNull] BitmapSource thumbnail = null) => BookmarkNewDialog.ShowDialog(BookmarkTool, source, name, thumbnail);

        #endregion

        #region [Override methods]

        /// <summary>
        ///     現在のバインディングを解除することで、オブジェクトをガーベージコレクションの対象とします。
        /// </summary>
        public override void Cleanup()
        {
            // Order matters here. File service events are detached first and any running drop is
            // cancelled. The auto layout is saved without a dialog while the documents still
            // exist, because SaveLayoutToFile asks each one to save its settings. Only then are
            // the tools and documents cleaned up.
            CleanupFileService();

            Commands.FileDropped.SafeCancel();
            SaveLayoutToFile(LAYOUT_AUTO_FILE_NAME, false);

            foreach (ToolPaneViewModel tool in Tools)
                tool.Cleanup();

            foreach (DocumentViewModel document in Documents)
                document.Cleanup();

            base.Cleanup();
        }

        #endregion

        #region [Commands]

        public CommandCollection Commands { get; protected set; }


        [DebuggerStepThrough]
        private void Command_OpenDocument_Execute()
        {
            string filter = ArchiveHelper.GetOpenFileDialogFilterString();

            // The filter string comes from ArchiveHelper and is also logged before the dialog
            // opens.
            ServiceManager.GetInstance<ILoggerService>()?.LogInformation($"OPEN DOCUMENT DIALOG {filter}");
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = AppConfig.Current.FindUiString("Workspace.OpenFileDialog")?.Text ?? "File Open Dialog",
                CheckFileExists = true,
                Filter = filter,
                Multiselect = false
            };

            // Cancelling the dialog does nothing. A chosen file is passed as a one-element
            // collection through FileDropped, with no target document packed, so the opening flag
            // and drop handling apply just as for a drag.
            if (dialog.ShowDialog() != true)
                return;

            CommandParameterPack parameter = new CommandParameterPack(
                new ReadOnlyCollection<FileInfo>(
                                              new[]
                                              {
                                                  new FileInfo(dialog.FileName)
                                              }));

            Commands.FileDropped.Execute(parameter);
        }

        [PureAttribute]
        private bool Command_OpenDocument_CanExecute()
        {
            // Combines the three busy flags with FileDropped's own CanExecute.
            return !IsDocumentOpening && !IsLayoutLoading && !IsLayoutSaving &&
                   Commands.FileDropped.CanExecute(null);
        }

        private async Task<object> Command_FileDroppedAsync_Execute(object parameter, CancellationToken token)
        {
            // A parameter of any other type is ignored, and the command completes with null.
            var cp = parameter as CommandParameterPack;
            if (cp == null)
                return null;

            IReadOnlyCollection<FileInfo> files = cp.Take<IReadOnlyCollection<FileInfo>>();
            DocumentViewModel document = cp.Take<DocumentViewModel>();

            ServiceManager.GetInstance<ILoggerService>()?.LogInformation("FILE DROPED");
            foreach (FileInfo file in files)
            {
                ServiceManager.GetInstance<ILoggerService>()?.LogInformation($"\tOPEN {file.FullName}");
                // The document taken from the pack, if any, becomes the overlay target for the
                // opened file.
                await OpenDocumentAsync(file, document);

                // 複数ファイルの開き込みは、Viewの動きからの都合上使われないため、直列実行の形式とする。
                break;
            }

            return null;
        }

        [DebuggerStepThrough]
        private void Command_QuickSaveLayout_Execute()
        {
            SaveLayoutToFile(LAYOUT_QUICK_FILE_NAME);
            // Saving can create the quick file that QuickLoadLayout's CanExecute checks for, so
            // that command's state is refreshed.
            Commands.QuickLoadLayout.RaiseCanExecuteChanged();
        }

        [PureAttribute]
        private bool Command_QuickSaveLayout_CanExecute()
        {
            return !IsDocumentOpening && !IsLayoutLoading && !IsLayoutSaving;
        }

        [DebuggerStepThrough]
        private void Command_QuickLoadLayout_Execute()
        {
            LoadLayoutFromFile(LAYOUT_QUICK_FILE_NAME);
        }

        [PureAttribute]
        private bool Command_QuickLoadLayout_CanExecute()
        {
            // Quick load is offered only once the quick layout file exists.
            return !IsDocumentOpening && !IsLayoutLoading
                   && !IsLayoutSaving
                   && File.Exists(MakeLayoutFileLocation(LAYOUT_QUICK_FILE_NAME));
        }

        [DebuggerStepThrough]
        private void Command_SaveLayout_Execute()
        {
            // Only shows the dialog modally over the main window; saving happens when a
            // NewLayoutDialogMessages.Submit message arrives, as registered in the constructor.
            new NewLayoutDialog { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        [PureAttribute]
        private bool Command_SaveLayout_CanExecute()
        {
            return !IsDocumentOpening && !IsLayoutLoading && !IsLayoutSaving;
        }

        [DebuggerStepThrough]
        private void Command_LoadLayout_Execute()
        {
            // Only shows the dialog; loading and deletion arrive as LayoutManagerDialogMessages
            // handled in the constructor.
            new LayoutManagerDialog { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        [PureAttribute]
        private bool Command_LoadLayout_CanExecute()
        {
            return !IsDocumentOpening && !IsLayoutLoading && !IsLayoutSaving;
        }

        #endregion

        #region Nested type: CommandCollection

        /// <summary>
        /// Holds the workspace's commands, each bound to the parent's private execute and
        /// can-execute methods. QuickLoadLayout is typed as RelayCommand so its
        /// RaiseCanExecuteChanged can be called, and FileDropped is an AsyncCommand created without
        /// a can-execute delegate.
        /// </summary>
        public class CommandCollection
        {
            ///<summary>
            ///     ドキュメントを開く.
            ///</summary>
            public ICommand OpenDocument { get; }

            ///<summary>
            ///     ファイルがドロップされた
            ///</summary>
            public AsyncCommand<object> FileDropped { get; }

            /// <summary>
            ///     レイアウト情報を クイック保存 します。
            /// </summary>
            public ICommand QuickSaveLayout { get; }

            /// <summary>
            ///     レイアウト情報を クイック読み込み します。
            /// </summary>
            public RelayCommand QuickLoadLayout { get; }

            /// <summary>
            ///     レイアウト情報を 新規保存 します。
            /// </summary>
            public ICommand SaveLayout { get; }

            ///<summary>
            ///     レイアウト情報を 読み込み します。
            ///</summary>
            public ICommand LoadLayout { get; }

            [DebuggerStepThrough]
            public CommandCollection([NotNull] WorkspaceViewModel parent)
            {
                OpenDocument = new RelayCommand(parent.Command_OpenDocument_Execute, parent.Command_OpenDocument_CanExecute);
                FileDropped = AsyncCommand.Create<object>(parent.Command_FileDroppedAsync_Execute);
                QuickSaveLayout = new RelayCommand(
                    parent.Command_QuickSaveLayout_Execute,
                    parent.Command_QuickSaveLayout_CanExecute);
                QuickLoadLayout = new RelayCommand(
                    parent.Command_QuickLoadLayout_Execute,
                    parent.Command_QuickLoadLayout_CanExecute);
                SaveLayout = new RelayCommand(
                    parent.Command_SaveLayout_Execute,
                    parent.Command_SaveLayout_CanExecute);
                LoadLayout = new RelayCommand(
                    parent.Command_LoadLayout_Execute,
                    parent.Command_LoadLayout_CanExecute);
            }
        }

        #endregion

        #region [Layout IO]

        /// <summary>
        /// Distinguishes layouts kept as files from layouts kept in the data store; the mode is
        /// part of every settings key.
        /// </summary>
        private enum LoadLayoutMode
        {
            File,
            Layout
        }

        private struct LayoutId
        {
            public LoadLayoutMode Mode { get; set; }

            public string Name { get; set; }

            #region [override method: ToString]

            public override string ToString()
            {
                // Example: Mode File with Name auto gives <File>-<auto>, while the same name in
                // the data store gives <Layout>-<auto>, so the two keep separate document
                // settings.
                return $"<{Mode}>-<{Name}>";
            }

            #endregion
        }

        /// <summary>
        /// The auto layout is written by Cleanup and read by LoadAutoLayout; the quick layout
        /// belongs to the quick save and quick load commands.
        /// </summary>
        private const string LAYOUT_AUTO_FILE_NAME = "auto";
        private const string LAYOUT_QUICK_FILE_NAME = "quick";
        private bool _isLayoutLoading;
        private bool _isLayoutSaving;
        /// <summary>
        /// Id of the layout currently being loaded, read by MatchLayoutContentAsync during
        /// deserialization.
        /// </summary>
        private LayoutId _currentLoadLid;

        #endregion

        #region [FileService]

        /// <summary>
        /// ファイル操作に関わるファイルサービスからのイベント通知を処理します。
        /// ここで行っているのは、遷移の管理などで、UI操作の同期はそれぞれのビューのイベントハンドラで行います。
        /// </summary>
        private void SetupFileService()
        {
            // Without a registered FileService nothing is subscribed; CleanupFileService checks
            // the same way.
            var service = ServiceManager.GetInstance<FileService>();
            if (service == null)
                return;

            service.ArchiveCreated += FileService_OnArchiveCreated;
            service.ArchiveDeleted += FileService_OnArchiveDeleted;
            service.ArchiveRenamed += FileService_OnArchiveRenamed;
            service.ItemCreated += FileService_OnItemCreated;
            service.ItemDeleted += FileService_OnItemDeleted;
            service.ItemRenamed += FileService_OnItemRenamed;
        }

        private void CleanupFileService()
        {
            var service = ServiceManager.GetInstance<FileService>();
            if (service == null)
                return;

            service.ArchiveCreated -= FileService_OnArchiveCreated;
            service.ArchiveDeleted -= FileService_OnArchiveDeleted;
            service.ArchiveRenamed -= FileService_OnArchiveRenamed;
            service.ItemCreated -= FileService_OnItemCreated;
            service.ItemDeleted -= FileService_OnItemDeleted;
            service.ItemRenamed -= FileService_OnItemRenamed;
        }

        private void FileService_OnArchiveCreated(object sender, FileService.ArchiveCreatedEventArgs e)
        {
        }

        private void FileService_OnArchiveDeleted(object sender, FileService.ArchiveDeletedEventArgs e)
        {
            var parent = e.OldParent;
            var selectArchiveIndex = -1;
            // Picks the replacement archive: the sibling now at the deleted archive's old index,
            // clamped to the last sibling, or the parent when no subarchives remain. Example:
            // deleting index 3 of 4 leaves 3 siblings, and Min(3, 2) selects index 2; with none
            // left, the index stays -1 and the parent is chosen.
            if (parent.Subarchives.Count > 0)
                selectArchiveIndex = Math.Max(0, Math.Min(e.OldIndex, parent.Subarchives.Count - 1));
            ArchiveViewModel selectArchive = selectArchiveIndex == -1 ? parent : parent.Subarchives[selectArchiveIndex];

            string oldLocation = e.OldLocation;
            // Only paths going on past a separator are nested; a drive root already ends in one.
            string oldPrefix = oldLocation.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // Documents are matched by location string. Those on the deleted archive are
            // re-pointed to the replacement; those on nested archives are closed on the UI thread
            // through CheckBeginInvokeOnUI.
            foreach (DocumentViewModel document in Documents.ToArray())
            {
                if (document.Archive == null)
                    continue;
                string location = document.Archive.Model.MakeLocation();
                if (oldLocation.Equals(location))
                {
                    // アーカイブが削除された場合、他のアーカイブを選択状態とする。
                    document.Setup(selectArchive);
                }
                else if (location.StartsWith(oldPrefix))
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(
                        () => { document.CloseCommand.Execute(null); });
                }
            }

            // 削除された（その配下も含む） アーカイブが現在の　アーカイブならば、最も近しい存在するアーカイブを選択状態とする。
            if (ExplorerTool.SelectedArchive != null)
            {
                string selectedLocation = ExplorerTool.SelectedArchive.Model.MakeLocation();
                // The selection moves when the explorer's selected archive is the deleted one or
                // lies inside it. Appending the separator lets the deleted path itself match the
                // prefix as well.
                if (ExplorerTool.SelectedArchive == e.Archive || (selectedLocation + Path.DirectorySeparatorChar).StartsWith(oldPrefix))
                {
                    // アーカイブが削除された場合、他のアーカイブを選択状態とする。
                    selectArchive.IsSelected = true;
                    ExplorerTool.SelectedArchive = selectArchive;
                    ItemListTool.Archive = selectArchive;
                    ItemListTool.SelectedItem = null;
                }
            }
        }

        private void FileService_OnArchiveRenamed(object sender, FileService.ArchiveRenamedEventArgs e)
        {
            // アーカイブ名の変更をドキュメントに反映する
            foreach (DocumentViewModel document in Documents.Where(x => x.Archive == e.Archive))
                document.UpdateName();
        }

        private void FileService_OnItemCreated(object sender, FileService.ItemCreatedEventArgs e)
        {
            ArchiveViewModel parent = e.Item.Parent;
            // A new item triggers a sort only when the item list is showing the item's archive.
            if (ItemListTool.Archive == parent)
                ItemListTool.Commands.ExecuteSort(true);
        }

        private void FileService_OnItemDeleted(object sender, FileService.ItemDeletedEventArgs e)
        {
            ArchiveViewModel parent = e.OldParent;
            int selectIndex = -1;
            if (parent.Items.Count > 0)
                selectIndex = Math.Max(0, Math.Min(e.OldIndex, parent.Items.Count - 1));
            ArchiveItemViewModel selectItem = selectIndex == -1 ? null : parent.Items[selectIndex];

            foreach (DocumentViewModel document in Documents.Where(x => x.Archive == parent))
            {
                // Documents that were showing the deleted item, or no item, move to the chosen
                // index. A load is queued on the UI thread only when there is an item to show.
                if (document.CurrentItemIndex == e.OldIndex || document.CurrentItemIndex == -1)
                {
                    document.UpdateCurrentItemIndex(selectIndex, true);
                    if (selectIndex != -1)
                        DispatcherHelper.CheckBeginInvokeOnUI(document.Load);
                }
            }

            if (ItemListTool.Archive == parent)
            {
                // The item list moves its selection only if it had none or had the deleted item
                // selected.
                if (ItemListTool.SelectedItem == null || ItemListTool.SelectedItem == e.Item)
                {
                    if (selectItem != null)
                        selectItem.IsSelected = true;

                    ItemListTool.SelectedItem = selectItem;
                }
            }
        }

        private void FileService_OnItemRenamed(object sender, FileService.ItemRenamedEventArgs e)
        {
            ArchiveViewModel parent = e.Item.Parent;
            foreach (DocumentViewModel document in Documents.Where(x => x.Archive == parent))
            {
                // Only documents whose current index equals the renamed item's index update their
                // name; the item list is then sorted again when it shows that archive.
                if (document.CurrentItemIndex == e.Index)
                    document.UpdateName();
            }

            if (ItemListTool.Archive == parent)
                ItemListTool.Commands.ExecuteSort(true);
        }

        #endregion
    }
}

/*
 * Base view model for a document pane that shows one item of an archive at a time and delegates
 * closing to its Workspace. Setup binds an archive and an item index and enables loading.
 * Selecting the document, or calling Load, cancels any running load and runs LoadCommand on
 * CurrentItem. That load reads the bytes through ArchiveHelper.LoadItemDataAsync and passes them
 * to the DecodeContent that a derived type supplies. Assigning Archive runs OnArchiveChanged and
 * then ArchiveChanged, and changing the index renames the document after the current item.
 * BeforeRecalculateItemIndex and RecalculateItemIndex must be called in that order around a
 * reordering of Archive.Items, so that the same item stays current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using evrorio.annotations;
using evrorio.baselib.abstracts;
using evrorio.corelib.asyncex.command;
using evrorio.corelib.service;
using evrorio.corelib.service.logging.abstracts;
using evrorio.workspace.archive;
using evrorio.workspace.controller;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.abstracts {
    /// <summary>
    /// ドキュメント モデルの基底クラス。 ここから派生する、受け持つ特定のドキュメントの型を作成する他、
    /// <see cref="Workspace"/> プロパティに対してドキュメントの閉じる、タイトルの変更を委譲する。
    /// <see cref="ArchiveChanged"/> イベントやフォーカスを得たときの画像を読み込むことを通知するなど、
    /// 提供コマンドの操作対象となるドキュメント部分を実装する。
    /// </summary>
    public abstract class DocumentViewModel : DocumentPaneViewModel {
        /// <summary>
        /// ドキュメントに紐づくアーカイブ情報とアイテム情報を表す。
        /// </summary>
        public sealed class ArchiveChangedEventArgs : EventArgs {
            /// <summary> 新旧の <see cref="ArchiveViewModel"/> からイベントの引数を構築する。</summary>
            public ArchiveChangedEventArgs(ArchiveViewModel newArchive , ArchiveViewModel oldArchive) {
                NewArchive = newArchive;
                OldArchive = oldArchive;
            }

            /// <summary> 新しく紐づいた <see cref="ArchiveViewModel"/>。</summary>
            public ArchiveViewModel NewArchive { get; }
            /// <summary>
            /// The archive bound before the change; it is null when the document had none, as on
            /// the first Setup.
            /// </summary>
            public ArchiveViewModel OldArchive { get; }
        }

        /// <summary>
        /// ドキュメントへのアイテムの読み込みに失敗したときに送られるイベントの引数
        /// </summary>
        public sealed class LoadFailedEventArgs : EventArgs {
            /// <summary>
            /// アイテムの読み込みに失敗したときに送られるイベントの引数を構築する。
            /// </summary>
            /// <param name="exception">発生した例外</param>
            /// <param name="item">読み込めなかったアイテム</param>
            public LoadFailedEventArgs([NotNull] Exception exception, [NotNull] ArchiveItemViewModel item) {
                Exception = exception;
                Item      = item;
            }

            /// <summary>
            /// 発生した例外
            /// </summary>
            public Exception Exception { get; }

            /// <summary>
            /// 読み込めなかったアイテム
            /// </summary>
            public ArchiveItemViewModel Item { get; }
        }

        /// <summary>
        /// ドキュメントが持つコマンドを集約する。
        /// </summary>
        public class CommandCollection {
            public CommandCollection(DocumentViewModel parent) {
                // The command is created once, here, and points at the parent's private handler.
                // It therefore always sends messages on behalf of the document that built this
                // collection.
                FileDropped = new RelayCommand<CommandParameterPack>(parent.Command_FileDropped);
            }

            public ICommand FileDropped { get; }
        }

        /// <summary>
        /// Created in the constructor with this document. It supplies NavigationCommands.
        /// </summary>
        private readonly DocumentController _controller;

        private          ArchiveViewModel? _archive;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private          string?           _documentInfo  = string.Empty;
        /// <summary>
        /// -1 means that no item is selected, and CurrentItem returns null for any negative index.
        /// </summary>
        private          int               _currentIndex  = -1;
        private          bool              _isControlling;
        private          RelayCommand?     _closeCommand;
        private          AsyncCommand<object>? _loadCommand;
        /// <summary>
        /// The item captured by BeforeRecalculateItemIndex. RecalculateItemIndex uses it to find
        /// the new index of the same item.
        /// </summary>
        private ArchiveItemViewModel? _oldItem;

        /// <summary>
        /// ドキュメントを構築する。<see cref="Workspace"/> を設定する。
        /// </summary>
        /// <param name="workspace">個々のドキュメントを管理・開閉クラス。</param>
        protected DocumentViewModel([NotNull] WorkspaceViewModel workspace) {
            Workspace   = workspace;
            _controller = new DocumentController(this);
            // Loading on selection happens only once Setup has set CanLoad. It also needs
            // LoadCommand to allow execution and to report no Execution yet. A document that was
            // selected before Setup therefore does not load until IsSelected changes again or Load
            // is called.
            PropertyChanged += (s, e) => {
                                   if (e.PropertyName == nameof(IsSelected)) {
                                       if (IsSelected && CanLoad && LoadCommand.CanExecute(null) && LoadCommand.Execution == null) {
                                           Load();
                                       }
                                   }
                               };
            Commands = new CommandCollection(this);
        }

        /// <summary>
        /// ドキュメントが読み込み可能状態かを確認し、
        /// ドキュメントがシリアライズしたアーカイブとアイテムの情報を復元するのに使用する。
        /// </summary>
        public bool CanLoad { get; private set; }

        /// <summary>
        /// ドキュメントを管理している <see cref="WorkspaceViewModel"/>。
        /// </summary>
        [NotNull]
        protected WorkspaceViewModel Workspace { get; }

        /// <summary>
        /// ドキュメントに紐付けられた <see cref="ArchiveViewModel"/>。
        /// </summary>
        [CanBeNull]
        public ArchiveViewModel? Archive {
            get => _archive;
            set {
                // The old value must be read before Set, because Set overwrites _archive. Set
                // returns false when the same archive is assigned again, and in that case no
                // notification or event is raised.
                var oldArchive = _archive;
                var hasChanged = Set(ref _archive, value);
                if (hasChanged) {
                    // ItemCount is derived from Archive, so it gets its own change notification.
                    RaisePropertyChanged(nameof(ItemCount));
                    var e = new ArchiveChangedEventArgs(_archive, oldArchive);
                    // The override runs before external ArchiveChanged subscribers, so derived
                    // state is already updated when they are called.
                    OnArchiveChanged(e);
                    ArchiveChanged?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// ドキュメントに紐付けられた <see cref="ArchiveViewModel"/> が変更に成功した後に発生するイベント。
        /// </summary>
        public event EventHandler<ArchiveChangedEventArgs> ArchiveChanged;

        /// <summary>
        /// ドキュメント へ紐づく <see cref="ArchiveViewModel"/> が変更された時に追加処理を行いたい場合は、オーバーライドする。
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnArchiveChanged(ArchiveChangedEventArgs e) {
        }

        public int GetArchiveReferencedDocumentCount(ArchiveViewModel archive) {
            return Workspace.GetArchiveReferencedDocumentCount(archive);
        }

        /// <summary>
        /// Does nothing while CurrentItem is null, so Title, ToolTip and the ids keep their
        /// previous values. Did is built from the item's location string, and its Value becomes the
        /// pane's ContentId.
        /// </summary>
        public void UpdateName() {
            if (CurrentItem != null) {
                Title     = CurrentItem.Name;
                ToolTip   = CurrentItem.Model.MakeLocation();
                Did       = new DocumentId(ToolTip);
                ContentId = Did.Value;
            }
        }

        public string DocumentInfo {
            get => _documentInfo;
            protected set => Set(ref _documentInfo, value);
        }

        public int CurrentItemIndex {
            get => _currentIndex;
            // The setter never forces, so assigning the current value again is a no-op.
            set => UpdateCurrentItemIndex(value);
        }

        /// <summary>
        /// force reruns the rename and the notifications even when the index is unchanged.
        /// RecalculateItemIndex writes _currentIndex without raising any of these, so a forced call
        /// with the same index is how they get refreshed afterwards.
        /// </summary>
        public void UpdateCurrentItemIndex(int index, bool force = false) {
            if (_currentIndex != index || force) {
                _currentIndex = index;
                // UpdateName runs before the notifications, so Title already matches the new item
                // when listeners read CurrentItem.
                UpdateName();
                RaisePropertyChanged(nameof(CurrentItemIndex));
                RaisePropertyChanged(nameof(CurrentItem));
                RaisePropertyChanged(nameof(ItemIndexIndicator));
            }
        }

        public ArchiveItemViewModel? CurrentItem {
            get {
                // Returns null until Archive.Children has finished successfully, which covers the
                // time while it is still running, faulted or canceled.
                if (!Archive.Children.IsSuccessfullyCompleted) {
                    return null;
                }

                // Out-of-range indexes give null instead of throwing. With 5 items, indexes -1 and
                // 5 both return null, and 0 through 4 return an item.
                if (CurrentItemIndex < 0 || Archive.Items.Count <= CurrentItemIndex) {
                    return null;
                }

                return Archive.Items[CurrentItemIndex];
            }
        }
        /// <summary>
        /// 0 when there is no archive or when its Items is null.
        /// </summary>
        public int ItemCount => Archive?.Items?.Count   ?? 0;

        /// <summary>
        /// ドキュメントの閲覧中の何番目のアイテムを見ているかを提供する。
        /// </summary>
        public string ItemIndexIndicator => $"{CurrentItemIndex + 1} / {ItemCount}";

        /// <summary>
        /// ドキュメントの一意な ID。<see cref="DocumentViewModel"/> や派生型の ContendId プロパティへも設定される。
        /// </summary>
        public DocumentId Did { get; private set; }

        /// <summary>
        /// ドキュメントにおのための操作コマンド群を提供する。
        /// </summary>
        public DocumentController.DocumentNavigationCommands NavigationCommands => _controller.NavigationCommands;

        /// <summary>
        /// ドキュメントがコマンドを操作しているかどうかを示す値
        /// </summary>
        /// <remarks>
        /// <see langword="true"/> のときはアクティブになる。<see langword="true"/> は複数の同時ドキュメントに同時設定できる。
        /// </remarks>
        public bool IsControlling {
            get => _isControlling;
            set => Set(ref _isControlling, value);
        }

        /// <summary>
        /// ドキュメントを閉じるコマンド
        /// </summary>
        public RelayCommand CloseCommand => _closeCommand ??= new RelayCommand(OnClose);

        /// <summary> <see cref="CloseCommand"/> が呼び出すメソッド：ドキュメントを閉じる </summary>
        protected virtual void OnClose() {
            // Any running load is canceled before the workspace removes the document.
            LoadCommand.SafeCancel();
            Workspace.CloseDocument(this);
        }

        /// <summary>
        /// アイテムを読み込むコマンド。実行するかどうかは操作時の判断に委ねる。
        /// </summary>
        [NotNull]
        public AsyncCommand<object> LoadCommand => _loadCommand ??= AsyncCommand.Create<object>(LoadAsync) !;

        /// <summary>
        /// The parameter must be an ArchiveItemViewModel, otherwise an exception is thrown. A
        /// TaskCanceledException ends the load with a null result instead of a fault. Any other
        /// exception, including an OperationCanceledException of another type, raises LoadFailed
        /// and is then rethrown, so the command still sees the failure.
        /// </summary>
        protected async Task<object> LoadAsync(object? parameter, CancellationToken token) {
            if (!(parameter is ArchiveItemViewModel item)) {
                throw new Exception("<null>");
            }

            try {
                // The bytes may come from the memory cache rather than from the archive; see
                // ArchiveHelper.LoadItemDataAsync.
                byte[] data = await ArchiveHelper.LoadItemDataAsync(item, token);

                return await DecodeContent(item, data);
            } catch (TaskCanceledException) {
                return null;
            } catch (Exception ex) {
                LoadFailed?.Invoke(this, new LoadFailedEventArgs(ex, item));
                throw;
            }
        }

        /// <summary>
        /// Derived types turn the raw bytes of an item into the object they display. The returned
        /// object becomes the result of LoadCommand.
        /// </summary>
        protected abstract Task<object> DecodeContent([NotNull] ArchiveItemViewModel item, [NotNull] byte[] data);

        /// <summary>
        /// アイテムのオブジェクトデータの読み込み処理中に発生した例外を送るイベント。
        /// 保存しても、エラー表示などに使っても良い。
        /// </summary>
        public event EventHandler<LoadFailedEventArgs> LoadFailed;

        /// <summary> ドキュメントのアーカイブ設定と　表示する項目位置のインデックスを再設定します。 </summary>
        public virtual void LoadSettings([NotNull] string lid, [NotNull] string did) {
            /* Virtual */
        }

        /// <summary>
        /// Does nothing in the base class; derived types override it to store their state.
        /// </summary>
        public virtual void SaveSettings([NotNull] string lid) {
            /* Virtual */
        }

        /// <summary>
        /// Archive is set first, so the rename triggered by the index change reads the new archive.
        /// CanLoad is set last. If selectedItemIndex equals the current index, no rename or
        /// notification happens.
        /// </summary>
        public void Setup(ArchiveViewModel archive, int selectedItemIndex = 0) {
            Archive          = archive;
            CurrentItemIndex = selectedItemIndex;
            CanLoad          = true;
        }

        /// <summary>
        /// Returns early when there is no current item. Otherwise it cancels any running load
        /// before starting a new one, so only the latest item's load continues.
        /// </summary>
        public virtual void Load() {
            ServiceManager.GetInstance<ILoggerService>()?.LogInformation($"Load {Title}");
            if (CurrentItem == null) {
                return;
            }
            LoadCommand.CancelCommand.Execute(null);
            LoadCommand.Execute(CurrentItem);
        }

        /// <summary>
        /// The step sizes used for moving back and forward. The base class returns 1 for both, and
        /// derived types may override them.
        /// </summary>
        public virtual int GetPreviousMovement() {
            return 1;
        }

        public virtual int GetNextMovement() {
            return 1;
        }

        public void BeforeRecalculateItemIndex() {
            // Must be called before Archive.Items is reordered, while CurrentItemIndex still
            // points at the old position.
            _oldItem = CurrentItem;
        }

        public void RecalculateItemIndex() {
            // IndexOf gives -1 when the saved item is no longer present, which leaves no current
            // item. No change notification is raised here.
            _currentIndex = Archive!.Items.IndexOf(_oldItem!);
        }

        public event EventHandler? SetControlRequired;

        public void FireSetControlRequiredEvent() {
            // Raised only on request; the document itself does not act on it.
            SetControlRequired?.Invoke(this, EventArgs.Empty);
        }

        public CommandCollection Commands { get; }

        private void Command_FileDropped(CommandParameterPack pack) {
            // Takes the dropped file list out of the parameter pack and sends it through the
            // messenger, with this document as the sender.
            MessengerInstance.Send(new DocumentMessages.FileDropped(this, pack.Take<IReadOnlyCollection<FileInfo>>()));
        }
    }
}

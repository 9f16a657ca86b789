/*
 * Code-behind for a WPF list of archives that restores saved column order, widths and sort state
 * from a data store when it is initialized, and stores them again when the main window closes.
 * Sorting goes through a custom comparer set on the ListCollectionView behind the
 * "CollectionViewSourceKey" resource. A column header click picks the property and the direction,
 * while a sort-requested message reapplies the last sort. When the DataContext becomes an
 * ArchiveListViewModel, commands, the property-change handler and messenger subscriptions are
 * registered; when it changes away from one, the handler and messages are removed. Grouping by
 * archive type is rebuilt after the view model's archive changes, and moves and deletes shift the
 * current item to a neighbour first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using evrorio.annotations;
using evrorio.configuration;
using evrorio.configuration.messages;
using evrorio.corelib.extensions;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;
using evrorio.FileManager;
using evrorio.workspace.commands;

using CancelEventArgs = System.ComponentModel.CancelEventArgs;
using ICollectionView = System.ComponentModel.ICollectionView;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using GalaSoft.MvvmLight.Messaging;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using SortDescription = System.ComponentModel.SortDescription;

// ReSharper disable RedundantNameQualifier
// ReSharper disable PossibleNullReferenceException

namespace evrorio.workspace.explorer {
    public partial class ArchiveListView {
        /// <summary>
        /// Set by the first main-window Closing so that, if Closing is raised more than once,
        /// unregistering and storing the settings run only the first time.
        /// </summary>
        bool _cleanuped;
        /// <summary>
        /// The persisted shape of the list's layout. CreateMemento flattens it into a protobuf
        /// memento, and Deserialize loads it back under Signature.
        /// </summary>
        [DataStore("config", "controls_settings")]
        sealed class Settings : IBlob {
            /// <summary>
            /// Serves both as the blob Id that Store writes under and as the key Deserialize loads
            /// with, so the two calls meet on the same entry.
            /// </summary>
            public static readonly string Signature = typeof(Settings).FullName;

            /// <summary>
            /// Defaults used when nothing is stored: ascending by Name, and empty arrays that pass
            /// Deserialize's equal-length check but move and resize no column.
            /// </summary>
            public Settings() {
                SortDescription = new SortDescription("Name", ListSortDirection.Ascending);
                ColumnHeaderWidths = new double[0];
                ColumnNames = new string[0];
            }

            /// <summary>
            /// A blank stored property name falls back to "Name". The arrays are taken as stored
            /// and may be null, which Deserialize checks before using them.
            /// </summary>
            public Settings(SettingsMemento memento) {
                var sortPropertyName = memento.SortPropertyName;
                if (string.IsNullOrWhiteSpace(sortPropertyName))
                    sortPropertyName = "Name";
                SortDescription = new SortDescription(sortPropertyName, memento.SortDirection);
                ColumnHeaderWidths = memento.ColumnHeaderWidths;
                ColumnNames = memento.ColumnNames;
            }

            public SortDescription SortDescription { get; set; }
            public double[] ColumnHeaderWidths { get; set; }
            public string[] ColumnNames { get; set; }

            //
            //  IBlob
            //
            public string Id {
                get { return Signature; }
            }

            /// <summary>
            /// A SortDescription is split into its property name and direction, because the memento
            /// stores plain fields. The arrays are assigned by reference, not copied.
            /// </summary>
            public IMemento CreateMemento() {
                return new SettingsMemento {
                                               SortPropertyName = SortDescription.PropertyName,
                                               SortDirection = SortDescription.Direction,
                                               ColumnHeaderWidths = ColumnHeaderWidths,
                                               ColumnNames = ColumnNames,
                                               Id = Id
                                           };
            }
        }

        /// <summary>
        /// The member numbers identify fields in stored data, so renumbering them changes how
        /// settings that are already saved are read back.
        /// </summary>
        [ProtoBuf.ProtoContract()]
        sealed class SettingsMemento : IMemento {
            [ProtoBuf.ProtoMember(1)]
            public string SortPropertyName { get; set; }
            [ProtoBuf.ProtoMember(2)]
            public ListSortDirection SortDirection { get; set; }
            [ProtoBuf.ProtoMember(3)]
            public double[] ColumnHeaderWidths { get; set; }
            [ProtoBuf.ProtoMember(4)]
            public string[] ColumnNames { get; set; }
            [ProtoBuf.ProtoMember(100)]
            public string Id { get; set; }
        }

        /// <summary>
        /// Turns the grouped Type value into a localized group header. Values that are not an
        /// ArchiveType, and types without a key, return Binding.DoNothing. A key with no UI string
        /// found yields null.
        /// </summary>
        sealed class GroupConverter : IValueConverter {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
                if (value is ArchiveType == false)
                    return Binding.DoNothing;

                var uiKey = (string)null;
                switch ((ArchiveType)value) {
                    case ArchiveType.Drive:
                        uiKey = "ArchiveList.Group.Drive";
                        break;
                    case ArchiveType.Folder:
                        uiKey = "ArchiveList.Group.Folder";
                        break;
                    case ArchiveType.File:
                        uiKey = "ArchiveList.Group.File";
                        break;
                }
                if (string.IsNullOrWhiteSpace(uiKey))
                    return Binding.DoNothing;

                return AppConfig.Current.FindUiString(uiKey)?.Text;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Orders entries first by ArchiveType, which is always ascending, so entries of one type
        /// stay together whatever column is chosen. The chosen property then decides within a type.
        /// For a property name not listed, entries of the same type compare as equal.
        /// </summary>
        sealed class SortComparer : IComparer<ArchiveViewModel>, System.Collections.IComparer {
            SortDescription _description;
            readonly NaturalStringComparer _nameComparer = new NaturalStringComparer();


            public SortComparer(SortDescription description) {
                _description = description;
            }

            public int Compare(ArchiveViewModel x, ArchiveViewModel y) {
                var ret = x.Type.CompareTo(y.Type);
                if (ret == 0) {
                    switch (_description.PropertyName) {
                        case "Name":
                            // Descending order swaps the arguments instead of negating the result.
                            // For example, sorting Size descending with x=10 and y=20 gives
                            // 20.CompareTo(10)=1, so the 20 entry comes first.
                            ret = _description.Direction != ListSortDirection.Ascending ? _nameComparer.Compare(y.Name, x.Name) : _nameComparer.Compare(x.Name, y.Name);
                            break;
                        case "Size":
                            ret = _description.Direction != ListSortDirection.Ascending ? y.Size.CompareTo(x.Size) : x.Size.CompareTo(y.Size);
                            break;
                        case "CreationTime":
                            ret = _description.Direction != ListSortDirection.Ascending ? y.CreationTime.CompareTo(x.CreationTime) : x.CreationTime.CompareTo(y.CreationTime);
                            break;
                        case "LastModifiedTime":
                            ret = _description.Direction != ListSortDirection.Ascending ? y.LastModifiedTime.CompareTo(x.LastModifiedTime) : x.LastModifiedTime.CompareTo(y.LastModifiedTime);
                            break;
                    }
                }
                return ret;
            }

            /// <summary>
            /// ListCollectionView.CustomSort takes the non-generic IComparer, so this overload is
            /// the one the view calls. An item that is not an ArchiveViewModel throws
            /// InvalidCastException.
            /// </summary>
            public int Compare(object x, object y) {
                return Compare((ArchiveViewModel)x, (ArchiveViewModel)y);
            }
        }

        // Fields
        GridViewColumn _lastClickedColumn;
        /// <summary>
        /// Written only by UpdateColumnHeaderTemplate, and read by Sort() and Serialize as the sort
        /// to reuse and to save.
        /// </summary>
        string _lastSortPropertyName;
        ListSortDirection _lastSortDirection;

        /// <summary>
        /// Null when the DataContext is anything else, and several handlers below dereference it
        /// without checking.
        /// </summary>
        ArchiveListViewModel ViewModel {
            get { return DataContext as ArchiveListViewModel; }
        }

        /// <summary>
        /// The View is read on each use, because the source creates a new view whenever its bound
        /// collection changes.
        /// </summary>
        CollectionViewSource ViewSource {
            get { return Resources["CollectionViewSourceKey"] as CollectionViewSource; }
        }

        public ArchiveListView() {
            InitializeComponent();
        }

        /// <summary>
        /// A double click opens the archive in the controlling document.
        /// </summary>
        void ListViewItem_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var viewItem = e.Source as ListViewItem;
            var archive = viewItem?.Content as ArchiveViewModel;
            if (archive == null)
                return;
            OpenArchive(archive, true);
        }

        void RegisterEvents() {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case ArchiveListViewModel.ArchiveProperty:
                    // The view source's binding hears the change after this handler and then makes a
                    // new view, so the grouping is set once it has.
                    Dispatcher.BeginInvoke(new Action(UpdateGroup));
                    break;
            }
        }

        void RegisterMessages() {
            Messenger.Default.Register<ConfigurationChangedMessage>(this, MessageHandler);
            Messenger.Default.Register<ArchiveMessages.ArchiveMoving>(this, MessageHandler);
            Messenger.Default.Register<ArchiveMessages.ArchiveMoved>(this, MessageHandler);
            Messenger.Default.Register<ExplorerViewModel.Messages.ArchiveDeleted>(this, MessageHandler);
        }

        /// <summary>
        /// Refreshes only when grid visibility changed, comparing the configuration carried by the
        /// message against the current one.
        /// </summary>
        void MessageHandler(ConfigurationChangedMessage message) {
            if (message.OldSystem.IsGridVisible != AppConfig.Current.System.IsGridVisible) {
                ViewSource?.View?.Refresh();
            }
        }

        /// <summary>
        /// Explorer syncing stays off until ArchiveMoved. If the moving archive is current, the
        /// next item becomes current; past the end, it steps back to the archive and then to the
        /// previous one. With three items and the third moving, MoveCurrentToNext fails, so the
        /// second becomes current.
        /// </summary>
        void MessageHandler(ArchiveMessages.ArchiveMoving message) {
            ViewModel.IsDisabledSyncExplorer = true;
            var view = ViewSource?.View;
            if (view == null)
                return;
            if (!ReferenceEquals(message.Archive, view.CurrentItem))
                return;
            if (view.MoveCurrentToNext() == false) {
                view.MoveCurrentTo(message.Archive);
                view.MoveCurrentToPrevious();
            }
        }

        void MessageHandler(ArchiveMessages.ArchiveMoved message) {
            ViewModel.IsDisabledSyncExplorer = false;
        }

        /// <summary>
        /// Refreshes only when the archive whose child was deleted is the one this list shows.
        /// </summary>
        void MessageHandler(ExplorerViewModel.Messages.ArchiveDeleted message) {
            if (ReferenceEquals(ViewModel.Archive, message.ParentDeletedArchive))
                ViewSource?.View?.Refresh();
        }

        /// <summary>
        /// Clearing before adding keeps exactly one group description, however often the view
        /// model's archive changes.
        /// </summary>
        void UpdateGroup() {
            var view = ViewSource?.View;
            if (view == null)
                return;
            if (!view.CanGroup)
                return;

            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new PropertyGroupDescription("Type", new GroupConverter()));
        }


        /// <summary>
        /// Deserialize must run before sorting is set up, because it records the last sort through
        /// UpdateColumnHeaderTemplate, and Sort() falls back on that. On close, the sort message is
        /// unregistered before the layout is stored.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            // HACK: Currentのソートの設定を復元する
            Deserialize();

            SetupSorting();

            Application.Current.MainWindow.Closing += (sender, args) => {
                if (_cleanuped)
                    return;
                _cleanuped = true;

                CleanupSorting();
                Serialize();
            };
        }

        /// <summary>
        /// The old view model is detached before the new one is attached, so the handlers are not
        /// doubled when the DataContext moves between two ArchiveListViewModels.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            if (e.Property == FrameworkElement.DataContextProperty && e.OldValue is ArchiveListViewModel) {
                ((ArchiveListViewModel)e.OldValue).PropertyChanged -= ViewModel_PropertyChanged;
                Messenger.Default.Unregister<ConfigurationChangedMessage>(this);
                Messenger.Default.Unregister<ArchiveMessages.ArchiveMoving>(this);
                Messenger.Default.Unregister<ArchiveMessages.ArchiveMoved>(this);
                Messenger.Default.Unregister<ExplorerViewModel.Messages.ArchiveDeleted>(this);
            }
            if (e.Property == FrameworkElement.DataContextProperty && DataContext is ArchiveListViewModel) {
                // コマンド、イベント、メッセージング
                RegisterCommands();
                RegisterEvents();
                RegisterMessages();
            }
            base.OnPropertyChanged(e);
        }

        void SetupSorting() {
            Messenger.Default.Register<ArchiveListMessages.SortRequested>(this, ReceiveMessage);
        }

        void CleanupSorting() {
            Messenger.Default.Unregister<ArchiveListMessages.SortRequested>(this);
        }

        void ReceiveMessage(ArchiveListMessages.SortRequested message) {
            Sort();
        }

        /// <summary>
        /// Padding is the filler header past the last column, so it never sorts. Clicking the same
        /// column again flips the last direction, and any other column starts ascending.
        /// </summary>
        void GridViewColumnHeader_OnClick(object sender, RoutedEventArgs e) {
            var header = e.OriginalSource as GridViewColumnHeader;
            if (header == null)
                return;
            if (header.Role == GridViewColumnHeaderRole.Padding)
                return;

            ListSortDirection direction;
            if (ReferenceEquals(header.Column, _lastClickedColumn))
                direction = _lastSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
                direction = ListSortDirection.Ascending;

            // _lastClickedColumn changes only inside UpdateColumnHeaderTemplate, which Sort calls,
            // so the next click compares against this column.
            Sort(new SortDescription(ResolvePropertyName(header.Column), direction));
        }

        /// <summary>
        /// Replacing CustomSort and refreshing re-sorts the whole view. If the view is not a
        /// ListCollectionView, nothing changes, the header arrows included.
        /// </summary>
        void Sort(SortDescription description) {
            var listCollectionView = ViewSource?.View as ListCollectionView;
            if (listCollectionView == null)
                return;

            listCollectionView.CustomSort = new SortComparer(description);

            UpdateColumnHeaderTemplate(description.PropertyName, description.Direction);

            listCollectionView.Refresh();
        }

        /// <summary>
        /// Reapplies the comparer already set. Only when none exists yet is one built from the last
        /// recorded property and direction.
        /// </summary>
        void Sort() {
            var listCollectionView = ViewSource?.View as ListCollectionView;
            if (listCollectionView == null)
                return;

            if (listCollectionView.CustomSort == null)
                listCollectionView.CustomSort = new SortComparer(new SortDescription(_lastSortPropertyName, _lastSortDirection));

            listCollectionView.Refresh();
        }

        /// <summary>
        /// Prefers a string Tag on a GridViewColumnHeader header, then the DisplayMemberBinding
        /// path, then the header itself when it is a string. The result is both the comparer's
        /// property name and the column's key in stored settings.
        /// </summary>
        [NotNull]
        string ResolvePropertyName([NotNull] GridViewColumn column) {
            if (column.Header is GridViewColumnHeader) {
                var gvch = (GridViewColumnHeader)column.Header;
                if (gvch.Tag is string)
                    return (string)gvch.Tag;
            }

            var pathString = column.GetDisplayMemberBindingPathString();
            if (pathString == null)
                pathString = column.Header as string;
            return pathString;
        }

        /// <summary>
        /// Puts the up or down arrow template on the matching column and clears the arrow on the
        /// previously sorted column. If no column matches, the old arrow is still cleared and
        /// _lastClickedColumn becomes null, but the property name and direction are still recorded.
        /// </summary>
        void UpdateColumnHeaderTemplate(string propertyName, ListSortDirection direction) {
            var grid = ListView.View as GridView;
            var column = grid?.Columns.FirstOrDefault(x => ResolvePropertyName(x) == propertyName);
            if (column != null) {
                if (direction == ListSortDirection.Ascending)
                    column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                else
                    column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
            }

            if (_lastClickedColumn != null && ReferenceEquals(_lastClickedColumn, column) == false)
                _lastClickedColumn.HeaderTemplate = null;

            _lastClickedColumn = column;
            _lastSortPropertyName = propertyName;
            _lastSortDirection = direction;
        }

        void RegisterCommands() {
            ExplorerCommands.Register<ArchiveListView>(ExplorerCommandType.OpenAsExplorer,
                                                       ExplorerCommands_OpenAsExplorer_Executed,
                                                       ExplorerCommands_OpenAsExplorer_CanExecute);
        }

        void ExplorerCommands_OpenAsExplorer_Executed(object sender, ExecutedRoutedEventArgs e) {
            ExplorerCommands.Helper.OpenAsExplorer(ListView.SelectedItem as ArchiveViewModel);
        }

        void ExplorerCommands_OpenAsExplorer_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ExplorerCommands.Helper.CanOpenAsExplorer(ListView.SelectedItem as ArchiveViewModel);
            e.Handled = true;
        }

        /// <summary>
        /// Does nothing when there is no view model.
        /// </summary>
        void OpenArchive([NotNull] ArchiveViewModel archive, bool openInControllingDocument) {
            ViewModel?.Commands.ExecuteOpenArchive(archive, openInControllingDocument);
        }

        void CommandBinding_OpenArchive_Executed(object sender, ExecutedRoutedEventArgs e) {
            var archive = ListView.SelectedItem as ArchiveViewModel;
            if (archive == null)
                return;
            // The parameter opens in the controlling document only when it equals "True" in an
            // exact, case-sensitive string match; any other value or a non-string opens it
            // otherwise.
            OpenArchive(archive, e.Parameter as string == bool.TrueString);
        }

        void CommandBinding_OpenArchive_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var archive = ListView.SelectedItem as ArchiveViewModel;
            // Enables Open only for a selected Folder, Drive or File.
            e.CanExecute = archive != null && (archive.Type == ArchiveType.Folder || archive.Type == ArchiveType.Drive || archive.Type == ArchiveType.File);
        }

        /// <summary>
        /// Before deleting, it moves the current position to a neighbour (next, or previous when at
        /// the end) and passes that neighbour to DeleteArchive as the item to select. When the
        /// archive is the only entry, the previous step lands before the first item, so null is
        /// passed. A failed delete puts the current position back on the archive.
        /// </summary>
        void DeleteArchive(object item) {
            if (ViewModel == null)
                return;

            var archive = item as ArchiveViewModel;
            if (archive == null)
                return;

            var viewSource = Resources["CollectionViewSourceKey"] as CollectionViewSource;
            var view = viewSource?.View;
            if (view == null)
                return;

            //
            // Selection
            //
            view.MoveCurrentTo(item);
            if (view.MoveCurrentToNext() == false) {
                view.MoveCurrentTo(item);
                view.MoveCurrentToPrevious();
            }

            if (ViewModel.DeleteArchive(archive, view.CurrentItem as ArchiveViewModel) == false)
                view.MoveCurrentTo(item);
        }

        void CommandBinding_DeleteArchive_Executed(object sender, ExecutedRoutedEventArgs e) {
            DeleteArchive(ListView.SelectedItem);
        }

        void CommandBinding_DeleteArchive_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var archive = ListView.SelectedItem as ArchiveViewModel;
            // Delete needs an editable model behind the selection, while bookmarking below needs
            // only a model.
            e.CanExecute = archive?.Model != null && archive.Model.CanEdit;
        }

        void AddToBookmark(object item) {
            ViewModel?.AddToBookmark(item as ArchiveViewModel);
        }

        void CommandBinding_AddToBookmark_Executed(object sender, ExecutedRoutedEventArgs e) {
            AddToBookmark(ListView.SelectedItem);
        }

        void CommandBinding_AddToBookmark_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var archive = ListView.SelectedItem as ArchiveViewModel;
            e.CanExecute = archive?.Model != null;
        }

        public void Deserialize() {
            var settings = ServiceManager.GetInstance<IDataStoreService>()?.Load<Settings>(Settings.Signature);
            // 未登録の列名のListタグはエラーにならないよう、空の設定で初期化する
            if (settings == null)
                settings = new Settings();

            var grid = ListView.View as GridView;
            if (grid == null)
                return;

            // Widths and names are paired by index, so both arrays must have the same length;
            // otherwise nothing is restored. For example, with saved [Size, Name] and the grid at
            // [Name, Size, ...], "Size" is found at 1, gets its width and moves to 0. "Name" is
            // then already at 1, so it stays. Columns not in the saved list keep their width and
            // follow the moved ones. Saved names with no column take no position.
            if (settings.ColumnHeaderWidths != null && settings.ColumnNames != null && settings.ColumnHeaderWidths.Length == settings.ColumnNames.Length) {
                // Counts only saved names that matched a column, so it is the index the next
                // matched column is moved to.
                var position = 0;
                for (var index = 0; index < settings.ColumnNames.Length; index++) {
                    var columnName = settings.ColumnNames[index];
                    var foundIndex = -1;
                    for (var i = 0; i < grid.Columns.Count; i++) {
                        if (ResolvePropertyName(grid.Columns[i]) != columnName)
                            continue;
                        grid.Columns[i].Width = settings.ColumnHeaderWidths[index];
                        foundIndex = i;
                        break;
                    }
                    if (foundIndex != -1 && position != foundIndex)
                        grid.Columns.Move(foundIndex, position);
                    if (foundIndex != -1)
                        position++;
                }
            }
            // Runs even when the arrays were unusable, so the sort arrow and the last-sort fields
            // are always restored from the settings or their defaults.
            UpdateColumnHeaderTemplate(settings.SortDescription.PropertyName, settings.SortDescription.Direction);
        }

        /// <summary>
        /// Widths and names are read in the current display order, which is what Deserialize
        /// rebuilds on the next start. Nothing is stored when the list has no GridView or no data
        /// store service is found.
        /// </summary>
        public void Serialize() {
            var grid = ListView.View as GridView;
            if (grid == null)
                return;

            var settings = new Settings {
                                            SortDescription = new SortDescription(_lastSortPropertyName, _lastSortDirection),
                                            ColumnHeaderWidths = grid.Columns.Select(x => x.Width).ToArray(),
                                            ColumnNames = grid.Columns.Select(ResolvePropertyName).ToArray()
                                        };
            ServiceManager.GetInstance<IDataStoreService>()?.Store(settings);
        }

        void EventSetter_OnDragEnterHandler(object sender, DragEventArgs e) {
        }

        void EventSetter_OnDragLeaveHandler(object sender, DragEventArgs e) {
        }
    }
}

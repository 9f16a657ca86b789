/*
 * Code-behind for the bookmark browser: it forwards tree selection to the view model, opens an
 * item on double-click, and sorts and lays out the detail list. Column order, widths and the last
 * sort are restored from SettingsLoaded messages and reported back when a GetViewSettings message
 * arrives with the View token. Message registrations and the PropertyChanged subscription follow
 * DataContext: both are dropped for the old view model and set up for the new one. The last sorted
 * column, property and direction are kept in three fields that UpdateColumnHeaderTemplate updates
 * together with the header arrow.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using evrorio.configuration;
using evrorio.configuration.messages;
using evrorio.corelib.extensions;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.data;

namespace evrorio.workspace.bookmark.views
{
    /// <summary>
    ///     Interaction logic for BookmarkView.xaml
    /// </summary>
    public partial class BookmarkView
    {
        /// <summary>
        /// Null whenever DataContext is not a BookmarkViewModel, so each caller checks it first.
        /// </summary>
        private BookmarkViewModel ViewModel => DataContext as BookmarkViewModel;


        /// <summary>
        /// Column whose header shows the sort arrow; clicking it again flips the direction instead
        /// of starting ascending.
        /// </summary>
        private GridViewColumn _lastClickedColumn;


        /// <summary>
        /// Property name and direction of the last sort; Sort() reuses them and GetViewSettings
        /// reports them.
        /// </summary>
        private string _lastSortPropertyName;


        private ListSortDirection _lastSortDirection;


        private CollectionViewSource DetailItemsViewSource {
            get {
                // Looked up on every access; null when the resource is missing or of another type,
                // hence the null-conditional uses.
                return Resources["DetailItemsViewSource"] as CollectionViewSource;
            }
        }


        /// <summary>
        ///     Constructor.
        /// </summary>
        public BookmarkView() {
            InitializeComponent();
        }


        private void RegisterMessages() {
            Messenger.Default.Register<messages.BookmarkMessages.SettingsLoaded>(this, MessageHandler);
            // Only GetViewSettings messages sent with BookmarkTokens.View reach this handler; the
            // other two are registered without a token.
            Messenger.Default.Register<messages.BookmarkMessages.GetViewSettings>(this, messages.BookmarkTokens.View, MessageHandler);

            Messenger.Default.Register<ConfigurationChangedMessage>(this, MessageHandler);
        }


        private void MessageHandler(messages.BookmarkMessages.SettingsLoaded message) {
            var viewSettings = message.Settings.ViewSettings;
            // Settings without view settings leave the current layout and sort untouched.
            if (viewSettings == null) {
                return;
            }

            if (BookmarkItemDetailListView.View is GridView view) {
                var columns = view.Columns;

                // For each saved column i, find the live column with the same property name, apply
                // its width and move it to position i. Example: saved [Name, Date] and live [Date,
                // Name]: i=0 finds Name at 1 and moves it to 0, giving [Name, Date]; i=1 finds
                // Date at 1, so nothing moves. A saved name with no live column is skipped.
                for (var i = 0; i < viewSettings.Columns.Length; i++) {
                    var columnInfo = viewSettings.Columns[i];

                    var foundIndex = -1;
                    for (var jj = 0; jj < columns.Count; jj++) {
                        if (ResolvePropertyName(columns[jj]) != columnInfo.PropertyName) {
                            continue;
                        }

                        columns[jj].Width = columnInfo.Width;
                        foundIndex = jj;

                        break;
                    }

                    if (foundIndex != -1 && i != foundIndex) {
                        columns.Move(foundIndex, i);
                    }
                }
            }

            // Restores the header arrow and the sort fields only; the comparer is built later by
            // Sort() when a folder gets selected.
            UpdateColumnHeaderTemplate(viewSettings.LastSortPropertyName, viewSettings.LastSortDirection);
        }


        private void MessageHandler(messages.BookmarkMessages.GetViewSettings message) {
            // Columns is left unset when the list's view is not a GridView.
            var result = new BookmarkViewSettings
                         {
                             LastSortPropertyName = _lastSortPropertyName, LastSortDirection = _lastSortDirection
                         };

            // Put in columns.
            if (BookmarkItemDetailListView.View is GridView view) {
                var columnCollection = new List<BookmarkColumnInfo>();

                foreach (var column in view.Columns) {
                    var columnInfo = new BookmarkColumnInfo {PropertyName = ResolvePropertyName(column), Width = column.Width};

                    columnCollection.Add(columnInfo);
                }

                result.Columns = columnCollection.ToArray();
            }

            // The answer goes back through the message's own callback.
            message.Execute(result);
        }


        private void MessageHandler(ConfigurationChangedMessage message) {
            // Only a change of IsGridVisible against the previous configuration refreshes the
            // detail list.
            if (message.OldSystem.IsGridVisible != AppConfig.Current.System.IsGridVisible) {
                DetailItemsViewSource?.View?.Refresh();
            }
        }


        private void BookmarkTreeView_OnSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
            if (ViewModel != null) {
                ViewModel.SelectedNode = BookmarkTreeView.SelectedItem as BookmarkNodeViewModel;
            }
        }


        private void EventSetter_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            object sourceItem = null;
            object sourceSelectedItem = null;

            // Case order matters: ListViewItem derives from ListBoxItem, so checking ListBoxItem
            // first would catch list-view clicks and read the search list's selection.
            switch (sender) {
                case TreeViewItem _:
                    sourceItem = (e.Source as TreeViewItem)?.DataContext as BookmarkNodeViewModel;
                    sourceSelectedItem = BookmarkTreeView.SelectedItem;
                    break;
                case ListViewItem _:
                    sourceItem = (e.Source as ListViewItem)?.DataContext as BookmarkNodeViewModel;
                    sourceSelectedItem = BookmarkItemDetailListView.SelectedItem;
                    break;
                case ListBoxItem _:
                    sourceItem = (e.Source as ListBoxItem)?.DataContext as BookmarkNodeViewModel;
                    sourceSelectedItem = SearchResultListBox.SelectedItem;
                    break;
            }

            // Acts only when the double-clicked node is the selected one in that control; the
            // event is then marked handled even for folders, where nothing runs.
            if (sourceSelectedItem != null && sourceSelectedItem == sourceItem) {
                if (ViewModel != null) {
                    if (sourceItem is BookmarkItemViewModel item) {
                        var command = item.Commands.OpenSource;
                        if (command.CanExecute(true)) {
                            command.Execute(true);
                        }
                    }
                }

                e.Handled = true;
            }
        }


        private void ViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(BookmarkViewModel.SelectedNode):
                    // Selecting a folder re-sorts its items, keeping any comparer already set.
                    var selected = ViewModel.SelectedNode;
                    if (selected != null && selected.IsFolder) {
                        Sort();
                    }

                    break;
            }
        }


        /// <summary>
        ///     Interface.
        /// </summary>
        /// <param name="e">Arguments.</param>
        /// <inheritdoc />
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e) {
            // Unregister(this) drops every message registration of this view, so handlers are not
            // doubled when the data context changes again.
            if (e.Property == DataContextProperty && e.OldValue is BookmarkViewModel oldViewModel) {
                oldViewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
                Messenger.Default.Unregister(this);
            }

            if (e.Property == DataContextProperty && ViewModel != null) {
                ViewModel.PropertyChanged += ViewModel_OnPropertyChanged;

                RegisterMessages();
                // A view made after the load missed SettingsLoaded.
                if (ViewModel.LoadedSettings != null) {
                    // Replays the settings a view created after loading would have missed;
                    // RegisterMessages runs first so later messages are not lost either.
                    MessageHandler(new messages.BookmarkMessages.SettingsLoaded(ViewModel.LoadedSettings));
                }
            }

            base.OnPropertyChanged(e);
        }


        private void GridViewColumnHeader_OnClick(object sender, RoutedEventArgs e) {
            if (!(e.OriginalSource is GridViewColumnHeader column)) {
                return;
            }

            // The padding header fills the space right of the last column and has no property to
            // sort by.
            if (column.Role == GridViewColumnHeaderRole.Padding) {
                return;
            }

            ListSortDirection direction;
            // Example: clicking Name three times gives ascending, then descending, then ascending
            // again; switching to another column starts ascending.
            if (column.Column == _lastClickedColumn) {
                // If same column clicked, invert the direction.
                direction = _lastSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            } else {
                // Always 'Ascending' for the new selected column.
                direction = ListSortDirection.Ascending;
            }

            Sort(new SortDescription(ResolvePropertyName(column.Column), direction));
        }


        private void Sort(SortDescription description) {
            if (!(DetailItemsViewSource?.View is ListCollectionView view)) {
                return;
            }

            // Each click replaces the comparer; the header arrow and remembered fields are updated
            // before the list is refreshed.
            view.CustomSort = new BookmarkItemComparer(description);
            UpdateColumnHeaderTemplate(description.PropertyName, description.Direction);

            view.Refresh();
        }


        private void Sort() {
            if (!(DetailItemsViewSource?.View is ListCollectionView view)) {
                return;
            }

            // An existing comparer is kept; one is built from the remembered property and
            // direction only when none is set.
            if (view.CustomSort == null) {
                var description = new SortDescription(_lastSortPropertyName, _lastSortDirection);
                view.CustomSort = new BookmarkItemComparer(description);
            }

            view.Refresh();
        }


        private void UpdateColumnHeaderTemplate(string propertyName, ListSortDirection direction) {
            // A blank name changes nothing, including the remembered fields.
            if (string.IsNullOrWhiteSpace(propertyName)) {
                return;
            }

            var view = BookmarkItemDetailListView.View as GridView;
            // If no column resolves to this name, no arrow is shown, but the old arrow is still
            // cleared and the fields still updated.
            var column = view?.Columns.FirstOrDefault(x => ResolvePropertyName(x) == propertyName);
            if (column != null) {
                // Set last sorted column header - arrow.
                if (direction == ListSortDirection.Ascending) {
                    column.HeaderTemplate = Resources["ArrowUpTemplate"] as DataTemplate;
                } else {
                    column.HeaderTemplate = Resources["ArrowDownTemplate"] as DataTemplate;
                }
            }

            // Remove arrow from previously sorted column header.
            if (_lastClickedColumn != null && _lastClickedColumn != column) {
                // Clears the arrow from the previously sorted column when a different one is now
                // sorted.
                _lastClickedColumn.HeaderTemplate = null;
            }

            _lastClickedColumn = column;
            _lastSortPropertyName = propertyName;
            _lastSortDirection = direction;
        }


        private string ResolvePropertyName(GridViewColumn column) {
            // A string Tag on the header wins, then the display-member binding path, then a string
            // header; null if none of these apply.
            if (column.Header is GridViewColumnHeader header) {
                if (header.Tag is string tag) {
                    return tag;
                }
            }

            return column.GetDisplayMemberBindingPathString() ?? column.Header as string;
        }
    }
}

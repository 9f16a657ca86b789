/*
 * Shows archive items in a WPF GridView list, lets the user sort by clicking column headers, keeps
 * column order and widths across runs, and sends open, bookmark and explorer commands to the view
 * model. A header click picks a direction and asks the view model to sort. A sorted message
 * registered under Token then puts an arrow template on the matching column and records it as the
 * last clicked column, which the next click reads to decide whether to toggle. Column layout is
 * read from the data store in OnInitialized and written once when the main window closes. Each
 * DataContext change re-registers commands, moves the PropertyChanged subscription and shows the
 * current sort arrow.
 */
namespace evrorio.workspace.explorer {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;

    using ProtoBuf;

    using evrorio.annotations;
    using evrorio.configuration;
    using evrorio.configuration.messages;
    using evrorio.corelib.asyncex.command;
    using evrorio.corelib.extensions;
    using evrorio.corelib.service;
    using evrorio.corelib.service.datastore.abstracts;
    using evrorio.corelib.service.datastore.attributes;
    using evrorio.extensions;
    using evrorio.pluginlib;
    using evrorio.workspace.commands;

    public partial class ItemListView : UserControl {
        /// <summary>
        /// Created anew on each run and shared by all instances; sorted messages reach
        /// MessageHandler only when they are sent with this same token.
        /// </summary>
        public static readonly Guid Token = Guid.NewGuid();

        /// <summary>
        /// Holds the saved column layout as two parallel arrays, where a width and a name with the
        /// same index describe one column. Its Id is always the full type name, so every
        /// ItemListView loads and stores one shared layout.
        /// </summary>
        [DataStore("config", "controls_layouts")]
        private sealed class Layout : IBlob {
            public static readonly string Signature = typeof(Layout).FullName;

            public Layout() {
                this.ColumnHeaderWidths = new double[0];
                this.ColumnNames = new string[0];
            }
            /// <summary>
            /// Copies the array references from the memento rather than the elements, so the
            /// memento must not be null.
            /// </summary>
            public Layout([NotNull] LayoutMemento memento) {
                this.ColumnHeaderWidths = memento.ColumnHeaderWidths;
                this.ColumnNames = memento.ColumnNames;
            }
            
            public double[] ColumnHeaderWidths { get; set; }
            public string[] ColumnNames { get; set; }

            public string Id { get { return Layout.Signature; } }
            public IMemento CreateMemento() {
                return new LayoutMemento {
                    ColumnHeaderWidths = this.ColumnHeaderWidths,
                    ColumnNames = this.ColumnNames,
                    Id = this.Id
                };
            }
        }

        /// <summary>
        /// The protobuf field numbers 1, 2 and 100 are what identify the fields in stored data, so
        /// changing them stops layouts that are already saved from reading back.
        /// </summary>
        [ProtoContract]
        private sealed class LayoutMemento : IMemento {
            [ProtoMember(1)]
            public double[] ColumnHeaderWidths { get; set; }
            [ProtoMember(2)]
            public string[] ColumnNames { get; set; }
            [ProtoMember(100)]
            public string Id { get; set; }
        }

        #region GroupConverter
        /// <summary>
        /// Turns a path into its parent part by cutting at the last slash, for example "a/b/c.txt"
        /// becomes "a/b" and "/x" becomes an empty string. Non-string values and strings without a
        /// slash return Binding.DoNothing, which leaves the target unchanged.
        /// </summary>
        private sealed class GroupConverter : IValueConverter {
            public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
                if(!(value is string)) {
                    return Binding.DoNothing;
                }
                var d = (string)value;
                var p = d.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                if(p == -1) {
                    return Binding.DoNothing;
                }
                return d.Substring(0, p);
            }
            public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
                throw new NotSupportedException();
            }
        }
        #endregion

        /// <summary>
        /// Written by UpdateColumnHeaderTemplate and can be null when no column matched. A header
        /// click reads it to decide whether to toggle the direction, and the sorted handler reads
        /// it to clear the old arrow.
        /// </summary>
        private GridViewColumn _lastClickedColumn;
        private ListSortDirection _lastSortDirection;

        private ItemListViewModel ViewModel { get { return (ItemListViewModel)this.DataContext; } }

        public ItemListView() {
            InitializeComponent();

            this.RegisterMessages();
        }

        /// <summary>
        /// Checks, in order, a string Tag on the header, the column's display member binding path,
        /// and then a plain string header; the result can be null. The same name serves as the sort
        /// property and as the key that matches saved layout entries.
        /// </summary>
        private String ResolvePropertyName([NotNull] GridViewColumn column) {
            if(column.Header is GridViewColumnHeader) {
                var header = (GridViewColumnHeader)column.Header;
                if(header.Tag is string) {
                    return (string)header.Tag;
                }
            }
            var result = column.GetDisplayMemberBindingPathString();
            if(result == null) {
                result = column.Header as string;
            }

            return result;
        }

        private void UpdateColumnHeaderTemplate(String propertyName, ListSortDirection direction) {
            var column = (ListView.View as GridView).With(x => x.Columns.FirstOrDefault(y => this.ResolvePropertyName(y) == propertyName));
            if(column != null) {
                if(direction == ListSortDirection.Ascending) {
                    column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else {
                    column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }
            }
            // Both fields are set even when no column matched, so a later click on any column
            // starts again at Ascending.
            this._lastClickedColumn = column;
            this._lastSortDirection = direction;
        }

        private void ViewModel_OnPropertyChanged(Object sender, PropertyChangedEventArgs e) {
            switch(e.PropertyName) {
            case "Archive":
                break;
            }
        }

        private void RegisterMessages() {
            // The sort message is filtered by Token, while the configuration message is received
            // without a token.
            Messenger.Default.Register<ItemListViewModel.Messages.SortedMessage>(
                this,
                ItemListView.Token,
                this.MessageHandler);
            Messenger.Default.Register<ConfigurationChangedMessage>(
                this,
                this.MessageHandler);
        }

        private void MessageHandler(ItemListViewModel.Messages.SortedMessage message) {
            // The work is dispatched to the UI thread because the message may arrive on another
            // thread. The previous arrow is cleared first so that only one column shows an arrow,
            // and the selection is scrolled back into view after the rows are reordered.
            DispatcherHelper.CheckBeginInvokeOnUI(
                () => {
                    if(this._lastClickedColumn != null) {
                        this._lastClickedColumn.HeaderTemplate = null;
                    }

                    var description = message.SortDescription;
                    this.UpdateColumnHeaderTemplate(description.PropertyName, description.Direction);

                    this.ListView.ScrollIntoView(this.ListView.SelectedItem);
                }
            );
        }

        private void MessageHandler(ConfigurationChangedMessage message) {
            // Refreshes the default view of the items only when the grid visibility setting
            // differs from its previous value; other configuration changes are ignored.
            if(message.OldSystem.IsGridVisible != AppConfig.Current.System.IsGridVisible) {
                var dataView = CollectionViewSource.GetDefaultView(this.ListView.ItemsSource);
                dataView?.Refresh();
            }
        }

        private void GridViewColumnHeader_OnClick(Object sender, RoutedEventArgs e) {
            var column = e.OriginalSource as GridViewColumnHeader;
            if(column == null) {
                return;
            }

            // The padding header fills the space to the right of the last column and has no column
            // behind it.
            if(column.Role == GridViewColumnHeaderRole.Padding) {
                return;
            }

            // Example: clicking Name first gives Ascending, clicking Name again gives Descending,
            // and clicking Size next gives Ascending. Toggling depends on the sorted message
            // having set _lastClickedColumn, because this click only requests the sort.
            var nextDirection = column.Column != this._lastClickedColumn
                ? ListSortDirection.Ascending
                : (this._lastSortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending);
            Sort(new SortDescription(ResolvePropertyName(column.Column), nextDirection));
        }

        private void Sort(SortDescription description) {
            this.ViewModel.Commands.ExecuteSort(description, false);
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            #region Move column to stored position
            // When no data store service is available, both loading here and saving on close are
            // skipped.
            var storeService =  ServiceManager.GetInstance<IDataStoreService>();
            var layout = storeService?.Load<Layout>(Layout.Signature);
            if(layout != null) {
                var view = (ListView.View as GridView);
                // When the stored arrays are missing or their lengths differ, the whole saved
                // layout is ignored and the columns keep their XAML order and widths.
                if( view != null 
                &&  layout.ColumnHeaderWidths != null
                &&  layout.ColumnNames != null
                &&  layout.ColumnHeaderWidths.Length == layout.ColumnNames.Length) {
                    // Stored names fill the positions in order, so columns already placed at lower
                    // indexes stay put. Example: stored [B, A], current [A, B, C]: i=0 moves B
                    // from 1 to 0, giving [B, A, C]; at i=1 A is already in place. Stored names
                    // with no matching column are skipped and take no position.
                    var position = 0;
                    for(var i = 0; i < layout.ColumnNames.Length; i++) {
                        var foundIndex = -1;
                        for(var j = 0; j < view.Columns.Count; j++) {
                            if(this.ResolvePropertyName(view.Columns[j]) == layout.ColumnNames[i]) {
                                // The width is applied as soon as a column matches, before any
                                // move.
                                view.Columns[j].Width = layout.ColumnHeaderWidths[i];
                                foundIndex = j;
                                break;
                            }
                        }
                        if(foundIndex != -1) {
                            if(position != foundIndex) {
                                view.Columns.Move(foundIndex, position);
                            }
                            position++;
                        }
                    }
                }
            }
            #endregion

            // Captured by the Closing handler below. Closing can be raised again after a cancelled
            // close, and this flag makes sure the layout is stored only once.
            var saved = false;
            Application.Current.MainWindow.Closing += (sender, args) => {
                if(saved) {
                    return;
                }
                saved = true;

                var view = (ListView.View as GridView);
                if(view == null) {
                    return;
                }

                // Stores the columns in their current display order, so the next load puts them
                // back in that order; a column whose name cannot be resolved is stored with a null
                // name.
                var newLayout = new Layout {
                    ColumnHeaderWidths = view.Columns.Select(x => x.Width).ToArray(),
                    ColumnNames = view.Columns.Select(x => this.ResolvePropertyName(x)).ToArray()
                };
                storeService?.Store(newLayout);
            };
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            // Commands are registered again on every DataContext change.
            if(e.Property == FrameworkElement.DataContextProperty) {
                this.RegisterCommands();

                // The handler is removed from the old view model before it is added to the new
                // one, so handlers do not pile up when the DataContext changes.
                if(e.OldValue is ItemListViewModel) {
                    ((ItemListViewModel)e.OldValue).PropertyChanged -= this.ViewModel_OnPropertyChanged;
                }
                if(this.ViewModel != null) {
                    this.ViewModel.PropertyChanged += this.ViewModel_OnPropertyChanged;
                }

                // Shows the arrow for a sort the new view model already has, without waiting for a
                // sorted message.
                var sortDescription = this.ViewModel?.SortDescription;
                if(sortDescription != null) {
                    this.UpdateColumnHeaderTemplate(sortDescription.Value.PropertyName, sortDescription.Value.Direction);
                }
            }
            base.OnPropertyChanged(e);
        }

        private void ListViewItem_MouseDoubleClick(Object sender, MouseButtonEventArgs e) {
            // Only rows whose content is an ArchiveItemViewModel are opened.
            var item = (e.Source as ListViewItem)?.Content as ArchiveItemViewModel;
            if(item == null) {
                return;
            }

            // The index is the item's position in the list as it is currently shown, which
            // includes any sorting.
            var index = ListView.Items.IndexOf(item);
            // The pack holds the parent, the item, its index and a fixed true, which the keyboard
            // path instead takes from the command parameter.
            this.ViewModel.Commands.OpenItem.Execute(new CommandParameterPack(new Object[] { item.Parent, item, index, true }));
        }

        #region RegisterCommands
        private void RegisterCommands() {
            ExplorerCommands.Register<ItemListView>(ExplorerCommandType.OpenAsExplorer, this.ExplorerCommands_OpenAsExplorer_Executed, this.ExplorerCommands_OpenAsExplorer_CanExecute);
        }

        private void ExplorerCommands_OpenAsExplorer_Executed(Object sender, ExecutedRoutedEventArgs e) {
            ExplorerCommands.Helper.OpenAsExplorer(this.ListView.SelectedItem as ArchiveItemViewModel);
        }

        /// <summary>
        /// Handled is set so the CanExecute query stops routing here.
        /// </summary>
        private void ExplorerCommands_OpenAsExplorer_CanExecute(Object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = ExplorerCommands.Helper.CanOpenAsExplorer(this.ListView.SelectedItem as ArchiveItemViewModel);
            e.Handled = true;
        }

        private void Command_OpenItem_Executed(Object sender, ExecutedRoutedEventArgs e) {
            var item = this.ListView.SelectedItem as ArchiveItemViewModel;
            if(item == null) {
                return;
            }

            var index = ListView.Items.IndexOf(item);
            // The last value is true only when the parameter is exactly the string "True", since
            // the comparison is ordinal and case-sensitive.
            this.ViewModel.Commands.OpenItem.Execute(new CommandParameterPack(new Object[] { item.Parent, item, index, (e.Parameter as string) == Boolean.TrueString }));
        }

        private void Command_OpenItem_CanExecute(Object sender, CanExecuteRoutedEventArgs e) {
            // Enabled whenever anything is selected, while Executed still returns early if the
            // selected item is not an ArchiveItemViewModel.
            e.CanExecute = this.ListView.SelectedItems.Count > 0;
        }
        #endregion

        #region Bookmark
        private void AddToBookmark(Object item) {
            this.ViewModel?.AddToBookmark(item as ArchiveItemViewModel);
        }

        private void CommandBinding_AddToBookmark_Executed(Object sender, ExecutedRoutedEventArgs e) {
            this.AddToBookmark(this.ListView.SelectedItem);
        }

        private void CommandBinding_AddToBookmark_CanExecute(Object sender, CanExecuteRoutedEventArgs e) {
            var item = this.ListView.SelectedItem as ArchiveItemViewModel;
            // Disabled when nothing is selected, when the selection is not an
            // ArchiveItemViewModel, or when its Model is null.
            e.CanExecute = item?.Model != null;
        }
        #endregion
    }
}

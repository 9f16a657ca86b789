using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using evrorio.annotations;

namespace evrorio.workspace.bookmark.views
{
    /// <summary>
    /// Interaction logic for BookmarkNewDialog.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public partial class BookmarkNewDialog
    {
        /// <summary>
        ///     Create a Bookmark.
        /// </summary>
        /// <param name="bookmark">Bookmark.</param>
        /// <param name="itemSource">Item source.</param>
        /// <param name="name">Name.</param>
        /// <param name="thumbnail">Thumbnail.</param>
        /// <returns><see langword="true" /> after OK, <see langword="false" /> after Cancel.</returns>
        [CanBeNull]
        public static bool? ShowDialog(
            [NotNull] BookmarkViewModel bookmark,
            [NotNull] string itemSource,
            [CanBeNull] string name = null,
            [CanBeNull] BitmapSource thumbnail = null)
        {
            // The window is owned by the main window so that CenterOwner places it over that
            // window. The view model is set in the same initializer, so bindings already have
            // their data when the dialog opens.
            var dialog = new BookmarkNewDialog
                         {
                             Owner = System.Windows.Application.Current.MainWindow, DataContext = new BookmarkNewDialogViewModel(bookmark, itemSource, name, thumbnail)
                         };

            // Blocks until the window closes and returns its DialogResult.
            return dialog.ShowDialog();
        }

        /// <summary>
        ///     View model for the dialog.
        /// </summary>
        private BookmarkNewDialogViewModel ViewModel => DataContext as BookmarkNewDialogViewModel;


        /// <summary>
        ///     Constructor.
        /// </summary>
        public BookmarkNewDialog() {
            InitializeComponent();

            // Set up events
            BookmarkTreeView.SelectedItemChanged += BookmarkTreeView_SelectedItemChanged;
        }


        private void BookmarkTreeViewSource_OnFilter(object sender, FilterEventArgs e) {
            e.Accepted = e.Item is BookmarkFolderViewModel;
        }


        /// <summary>
        /// The tree only lists folders, and any other selection becomes null. The view model then
        /// re-checks the name against the chosen folder.
        /// </summary>
        private void BookmarkTreeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // InitializeComponent wires this handler before DataContext is assigned, so a
            // selection change can arrive with no view model yet.
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.SelectedFolder = BookmarkTreeView.SelectedItem as BookmarkFolderViewModel;
        }


        /// <summary>
        ///     Interface.
        /// </summary>
        /// <param name="e">Arguments.</param>
        /// <inheritdoc />
        protected override void OnClosed(System.EventArgs e)
        {
            // The view model is created for this dialog alone and is cleaned up together with the
            // window.
            ViewModel?.Cleanup();
            base.OnClosed(e);
        }


        /// <summary>
        ///     Interface.
        /// </summary>
        /// <param name="e">Arguments.</param>
        /// <inheritdoc />
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The view model's Ok and Cancel set its DialogResult, which closes this window.
            if (e.Property == DataContextProperty && ViewModel != null)
            {
                ViewModel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(BookmarkNewDialogViewModel.DialogResult))
                        DialogResult = ViewModel.DialogResult;
                };
            }

            base.OnPropertyChanged(e);
        }
    }
}

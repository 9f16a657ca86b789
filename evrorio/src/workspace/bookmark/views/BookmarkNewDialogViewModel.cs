/*
 * Backs the dialog that adds one bookmark item to a folder of an existing bookmark tree. The
 * constructor fills in the name, using the given name or a default built from the source path, and
 * preselects the first root node if it is a folder. Changing the folder or the name re-runs the
 * name checks. Folders made with NewFolder are remembered so that Cancel can detach them again. Ok
 * creates the item in the selected folder, keeps those folders and sets DialogResult, which the
 * hosting window copies into its own result to close.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.CommandWpf;
using System.ComponentModel.DataAnnotations;
using evrorio.annotations;
using evrorio.corelib.asyncex;
using evrorio.validation.abstracts;
using evrorio.workspace.bookmark.annotations;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark.views
{
    /// <summary>
    ///     Bookmark dialog - view model.
    /// </summary>
    public sealed class BookmarkNewDialogViewModel : ValidationViewModelBase
    {
        /// <summary>
        /// Tree that new folders and the new item are added to; Root and Initialization read
        /// straight through to it.
        /// </summary>
        private readonly BookmarkViewModel _bookmark;

        /// <summary>
        /// Folders created during this dialog; Cancel removes each from its parent, while Ok clears
        /// the list so they stay.
        /// </summary>
        private readonly List<BookmarkFolderViewModel> _addedFolders = new List<BookmarkFolderViewModel>();

        /// <inhertidoc />
        [NotNull]
        public NotifyTaskCompletion<object> Initialization => _bookmark.Deserialization;


        /// <inhertidoc />
        [NotNull]
        public ReadOnlyObservableCollection<BookmarkNodeViewModel> Root => _bookmark.Root;


        /// <summary>
        ///     Command collection.
        /// </summary>
        [NotNull]
        public CommandCollection Commands { get; }


        private BookmarkFolderViewModel _selectedFolder;


        /// <summary>
        ///     Selected folder.
        /// </summary>
        [CanBeNull]
        public BookmarkFolderViewModel SelectedFolder {
            get => _selectedFolder;
            set {
                if (!Set(ref _selectedFolder, value)) {
                    return;
                }

                // Re-run the ItemName checks whenever the folder changes, so the name's errors
                // always reflect the current folder; Set returns false for an equal value, so
                // reselecting the same folder does nothing.
                UpdateErrors(_itemName, nameof(ItemName));
            }
        }


        private string _itemName;


        /// <summary>
        ///     Item name.
        /// </summary>
        [NotNull]
        [MinLength(1, ErrorMessage = "Bookmark.Validation.Name.Length")]
        [BookmarkInvalidNameChars(new[] {'\\'}, ErrorMessage = "Bookmark.Validation.Name.InvalidChar")]
        [BookmarkUnique(ErrorMessage = "Bookmark.Validation.Name.AlreadyExists")]
        public string ItemName {
            get => _itemName;
            set {
                if (!Set(ref _itemName, value)) {
                    return;
                }

                UpdateErrors(_itemName, nameof(ItemName));
            }
        }


        private string _itemTagText;


        public string ItemTagText {
            get => _itemTagText;
            // The value is normalized before Set compares and stores it, so the stored text can
            // differ from what was typed.
            set => Set(ref _itemTagText, BookmarkHelper.NormalizeTagText(value));
        }


        private bool? _dialogResult;


        /// <summary>
        ///     True after Ok, false after Cancel; the dialog closes itself with this result.
        /// </summary>
        public bool? DialogResult {
            get => _dialogResult;
            // Only Ok and Cancel assign this; the window listens for its change notification and
            // closes with the same value.
            private set => Set(ref _dialogResult, value);
        }


        /// <summary>
        ///     Item source file.
        /// </summary>
        public string ItemSource { get; }


        /// <summary>
        ///     Thumbnail.
        /// </summary>
        public BitmapSource Thumbnail { get; }


        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="bookmark">Bookmark.</param>
        /// <param name="itemSource">Item source file path.</param>
        /// <param name="name">Item (display) name.</param>
        /// <param name="thumbnail">Tumbnail.</param>
        public BookmarkNewDialogViewModel(
            [NotNull] BookmarkViewModel bookmark,
            [NotNull] string itemSource,
            [CanBeNull] string name = null,
            [CanBeNull] BitmapSource thumbnail = null) {
            _bookmark = bookmark;
            ItemSource = itemSource;
            Thumbnail = thumbnail;

            // A null, empty or whitespace-only name falls back to a default derived from the
            // source path.
            if (string.IsNullOrWhiteSpace(name)) {
                ItemName = BookmarkHelper.MakeDefaultItemName(itemSource);
            } else {
                ItemName = name;
            }

            // Null when the root is empty or its first node is not a folder; NewFolder and Ok then
            // stay disabled until a folder is picked.
            SelectedFolder = Root.FirstOrDefault() as BookmarkFolderViewModel;


            // Built last; the command delegates read the folder and name set above.
            Commands = new CommandCollection(this);
        }


        /// <inhertidoc />
        public override void Cleanup() {
            base.Cleanup();
        }


        /// <summary>
        ///     Command collection.
        /// </summary>
        public sealed class CommandCollection
        {
            public RelayCommand NewFolder { get; }


            public RelayCommand Ok { get; }


            public RelayCommand Cancel { get; }


            /// <param name="parent">Parent.</param>
            public CommandCollection([NotNull] BookmarkNewDialogViewModel parent) {
                NewFolder = new RelayCommand(parent.Command_NewFolder, parent.Command_CanNewFolder);
                Ok = new RelayCommand(parent.Command_Ok, parent.Command_CanOk);
                Cancel = new RelayCommand(parent.Command_Cancel);
            }
        }


        private void Command_NewFolder() {
            var newFolder = BookmarkHelper.NewFolder(SelectedFolder);
            if (newFolder != null) {
                _addedFolders.Add(newFolder);
            }
        }


        private bool Command_CanNewFolder() {
            return SelectedFolder != null;
        }


        private void Command_Ok() {
            // SelectedFolder is non-null here because Command_CanOk requires it; the thumbnail is
            // attached after the item is created.
            var newItem = BookmarkHelper.NewItem(SelectedFolder, ItemSource, ItemName, ItemTagText);
            newItem.Thumbnail = Thumbnail;

            _addedFolders.Clear();
            DialogResult = true;
        }


        private bool Command_CanOk() {
            // All four must hold: the name is valid, a folder is selected, that folder has no
            // errors, and the bookmark's Deserialization task has completed.
            return NoErrors && SelectedFolder != null && SelectedFolder.NoErrors && Initialization.IsCompleted;
        }


        private void Command_Cancel() {
            foreach (var folder in _addedFolders) {
                // Folders without a parent are skipped by the null check.
                folder.Parent?.Remove(folder, false);
            }

            _addedFolders.Clear();
            DialogResult = false;
        }
    }
}

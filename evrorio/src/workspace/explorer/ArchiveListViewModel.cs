/*
 * Keeps a tool pane in step with the explorer's selection. When the explorer's selected archive
 * changes, the pane shows that archive's parent as the listed archive and, unless syncing is
 * disabled, selects the chosen archive as the subarchive. A change of listed archive sends a sort
 * request message through the UI dispatcher. Opening an archive goes through the command
 * collection, which packs the arguments that the async handler unpacks before asking the workspace
 * to open the document.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using evrorio.annotations;
using evrorio.corelib.asyncex.command;
using evrorio.workspace.abstracts;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.explorer
{
    public sealed class ArchiveListViewModel : ToolPaneViewModel
    {
        private readonly WorkspaceViewModel _workspace;
        private readonly ExplorerViewModel _explorer;
        private ArchiveViewModel _archive;
        private ArchiveViewModel _selectedSubarchive;

        public const string ArchiveProperty = nameof(Archive);

        public ArchiveViewModel Archive
        {
            get { return _archive; }
            set
            {
                // Set returns true only when the value really changes, so assigning the same
                // archive again does not trigger a sort.
                if (Set(ref _archive, value))
                    Sort();
            }
        }

        public ArchiveViewModel SelectedSubarchive
        {
            get { return _selectedSubarchive; }
            set { Set(ref _selectedSubarchive, value); }
        }

        /// <summary>
        /// When true, explorer selection changes still update Archive but leave SelectedSubarchive
        /// untouched.
        /// </summary>
        public bool IsDisabledSyncExplorer { get; set; }

        public ArchiveListViewModel([NotNull] WorkspaceViewModel workspace, [NotNull] ExplorerViewModel explorer)
            : base("ArchiveList.Name")
        {
            _workspace = workspace;
            _explorer = explorer;
            // This subscription ties the pane to the explorer until Cleanup removes it, so Cleanup
            // must run when the pane is discarded.
            _explorer.PropertyChanged += Explorer_OnPropertyChanged;

            Commands = new CommandCollection(this);
        }

        public bool DeleteArchive(ArchiveViewModel archive, ArchiveViewModel nextSelectArchive)
        {
            return _explorer.DeleteArchive(archive, nextSelectArchive);
        }

        public void AddToBookmark(ArchiveViewModel archive)
        {
            _workspace.OpenBookmarkNewDialog(archive);
        }

        private void Explorer_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedArchive":
                    if (_explorer.SelectedArchive != null)
                    {
                        // For example, selecting a child in the explorer lists its parent here. A
                        // null parent clears the list, and the sort request is then skipped.
                        Archive = _explorer.SelectedArchive.Parent;
                        if (!IsDisabledSyncExplorer)
                        {
                            SelectedSubarchive = _explorer.SelectedArchive;
                        }
                    }
                    break;
            }
        }

        public override void Cleanup()
        {
            // Unsubscribing before the base cleanup stops later explorer changes from reaching
            // this pane.
            _explorer.PropertyChanged -= Explorer_OnPropertyChanged;
            base.Cleanup();
        }

        #region Commands

        public CommandCollection Commands { get; }

        /// <summary>
        /// The parameter is a CommandParameterPack with the archive then the open-in-controlling-document flag,
        /// read back with Take in that order; any other parameter type is ignored.
        /// </summary>
        private async Task OpenArchiveAsync(object parameter, CancellationToken token)
        {
            var pack = parameter as CommandParameterPack;
            if (pack == null)
                return;
            var archive = pack.Take<ArchiveViewModel>();
            var openInControllingDocument = pack.Take<bool>();

            await _workspace.OpenDocumentFromArchiveAsync(archive, openInControllingDocument, true);
        }

        #endregion
        #region sort
        public void Sort()
        {
            // CheckBeginInvokeOnUI runs RequestSort at once when already on the UI thread, and
            // otherwise queues it to the dispatcher.
            DispatcherHelper.CheckBeginInvokeOnUI(RequestSort);
        }

        private void RequestSort()
        {
            // No sort message is sent while no archive is listed.
            if (Archive == null)
                return;
            MessengerInstance.Send(new ArchiveListMessages.SortRequested());
        }
        #endregion
        #region collection
        public sealed class CommandCollection
        {
            public AsyncCommand<object> OpenArchive { get; }

            public CommandCollection([NotNull] ArchiveListViewModel parent)
            {
                OpenArchive = AsyncCommand.Create(parent.OpenArchiveAsync);
            }

            public void ExecuteOpenArchive([NotNull] ArchiveViewModel archive, bool openInControllingDocument)
            {
                // The archive and flag are packed in the same order that OpenArchiveAsync takes
                // them back out.
                OpenArchive.Execute(new CommandParameterPack(archive, openInControllingDocument));
            }
        }
        #endregion
    }
}

/*
 * View model for the explorer pane that owns the tree's root collection, tracks the selected
 * archive and exposes delete and bookmark commands. The constructor seeds Root with a single
 * Computer node and starts the file service's watch after that node's children have loaded. A
 * delete sends the archive's location to the FileService, picks the node to select next, removes
 * the archive from its parent and broadcasts ArchiveDeleted. SelectedArchive is read and written
 * under a lock, and the tree sets it through SelectedItemChangedCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using Microsoft.VisualBasic.FileIO;

using evrorio.annotations;
using evrorio.configuration;
using evrorio.corelib.service;
using evrorio.workspace.abstracts;
using evrorio.workspace.commands;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.explorer
{
    public sealed class ExplorerViewModel : ToolPaneViewModel
    {
        public static class Messages
        {
            /// <summary>
            /// Sent after a deletion. It carries the removed node, the node chosen in its place and
            /// the parent it was removed from.
            /// </summary>
            public sealed class ArchiveDeleted : MessageBase
            {
                [NotNull]
                public ArchiveViewModel DeletedArchive { get; }

                [CanBeNull]
                public ArchiveViewModel NewSelectedArchive { get; }

                [CanBeNull]
                public ArchiveViewModel ParentDeletedArchive { get; }

                public ArchiveDeleted([NotNull] ArchiveViewModel deletedArchive,
                    [CanBeNull] ArchiveViewModel newSelectedArchive, [CanBeNull] ArchiveViewModel parentDeletedArchive)
                {
                    DeletedArchive = deletedArchive;
                    NewSelectedArchive = newSelectedArchive;
                    ParentDeletedArchive = parentDeletedArchive;
                }
            }
        }

        /// <summary>
        /// Each command pairs an action with a CanExecute check based on the selected archive.
        /// </summary>
        public sealed class CommandCollection
        {
            public RelayCommand Delete { get; }

            public RelayCommand AddToBookmark { get; }

            public CommandCollection(ExplorerViewModel parent)
            {
                Delete = new RelayCommand(parent.DeleteArchive, parent.CanDeleteArchive);
                AddToBookmark = new RelayCommand(parent.Command_AddToBookmark_Execute, parent.Command_AddToBookmark_CanExecute);
            }
        }

        private readonly WorkspaceViewModel _workspace;

        public ObservableCollection<ArchiveViewModel> Root { get; }

        private readonly ArchiveViewModel _computer;

        public ExplorerViewModel([NotNull] WorkspaceViewModel workspace) : base("Explorer.Name")
        {
            _workspace = workspace;
            Commands = new CommandCollection(this);
            ExplorerCommands.Setup();
            Root = new ObservableCollection<ArchiveViewModel>();
            _computer = new ArchiveViewModel(ArchiveType.Computer, null) { Name = "Computer" };
            Root.Add(_computer);
            // The returned task is not awaited, so the constructor returns before the watch
            // starts.
            StartFileService();
        }
        private async Task StartFileService()
        {
            await _computer.Children.TaskCompletion;
            // When no FileService instance is available, no watch is started.
            ServiceManager.GetInstance<FileService>()?.StartWatch();
        }

        /// <summary>
        /// Guards _selectedArchive. Set raises its change notification while this lock is held.
        /// </summary>
        private object _guard = new object();
        private ArchiveViewModel _selectedArchive;

        public ArchiveViewModel SelectedArchive
        {
            get
            {
                lock (_guard)
                {
                    return _selectedArchive;
                }
            }
            set
            {
                lock (_guard)
                {
                    Set(ref _selectedArchive, value);
                }
            }
        }

        public CommandCollection Commands { get; }

        private void DeleteArchive()
        {
            DeleteArchive(SelectedArchive, null);
        }

        /// <summary>
        /// Returns true once the archive is deleted and removed from the tree. A null archive or a
        /// root node with no Parent is refused. A user cancel returns false. FileNotFoundException
        /// counts as success, so the stale node still leaves the tree. Any other error shows a
        /// dialog and returns false.
        /// </summary>
        public bool DeleteArchive(ArchiveViewModel archive, ArchiveViewModel nextSelectArchive)
        {
            if (archive?.Parent == null)
            {
                return false;
            }
            try
            {
                // UICancelOption.ThrowException turns a user cancel in the dialog into
                // OperationCanceledException, which is caught below.
                ServiceManager.GetInstance<FileService>()?.DeleteFile(archive.Model.MakeLocation(), UIOption.AllDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
            }
            catch (FileNotFoundException)
            {
                // ignore
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                AppConfig.Current.ShowInformationDialog("DialogMessage.ArchiveDeleteFailed", ex.Message);
                return false;
            }

            var archivesParent = archive.Parent;
            if (nextSelectArchive == null)
            {
                if (archivesParent.Subarchives.Count > 1)
                {
                    var index = archivesParent.Subarchives.IndexOf(archive);
                    // Prefers the next sibling and falls back to the previous one. With three
                    // subarchives, deleting index 1 selects index 2, and deleting index 2 selects
                    // index 1. An only child hands selection to its parent instead.
                    var nextIndex = Math.Max(0, index + 1 < archivesParent.Subarchives.Count ? index + 1 : index - 1);
                    nextSelectArchive = archivesParent.Subarchives[nextIndex];
                }
                else
                {
                    nextSelectArchive = archivesParent;
                }
            }
            // Selection moves only when the deleted node was the selected one. Otherwise
            // nextSelectArchive is only reported in the message.
            if (archive == SelectedArchive)
            {
                SelectedArchive = nextSelectArchive;
                if (nextSelectArchive != null)
                {
                    nextSelectArchive.IsSelected = true;
                }
            }

            archivesParent.Subarchives.Remove(archive);

            MessengerInstance.Send(new Messages.ArchiveDeleted(archive, nextSelectArchive, archivesParent));
            return true;
        }

        private bool CanDeleteArchive()
        {
            // A node without a Model cannot be deleted.
            return SelectedArchive?.Model != null && SelectedArchive.Model.CanEdit;
        }

        private void Command_AddToBookmark_Execute()
        {
            _workspace.OpenBookmarkNewDialog(SelectedArchive);
        }

        private bool Command_AddToBookmark_CanExecute()
        {
            return SelectedArchive != null;
        }

        private RelayCommand<RoutedPropertyChangedEventArgs<object>> _selectedItemChangedCommand;

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public RelayCommand<RoutedPropertyChangedEventArgs<object>> SelectedItemChangedCommand
        {
            get
            {
                // The command is created on first access and reused after that.
                return _selectedItemChangedCommand ?? (_selectedItemChangedCommand = new RelayCommand<RoutedPropertyChangedEventArgs<object>>(OnSelectedItemChanged));
            }
        }

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        public void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            // A null NewValue clears the selection.
            SelectedArchive = (ArchiveViewModel)e.NewValue;
        }
    }
}

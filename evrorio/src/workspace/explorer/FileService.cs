/*
 * Keeps the explorer's tree of archive and item view models in step with the disk, and raises
 * events whenever that tree changes. After StartWatch, a UI-dispatcher timer polls the drive list
 * every five seconds. It creates one recursive FileSystemWatcher for each drive that becomes ready
 * and disposes the watcher of each drive that disappears or stops being ready. Real watcher
 * events, and synthetic ones made for drive arrival and removal, all pass through
 * FileSystemWatcherHandler. That handler moves the work onto the UI thread and picks a create,
 * change, delete or rename handler, which finds nodes through ExplorerSearcher, edits the tree and
 * raises the Archive* or Item* events. MoveFile and DeleteFile put their paths in a mask set so
 * the watcher handlers ignore the echoes of the service's own operations. _guard serializes access
 * to that mask set and to the drive snapshot.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.corelib;
using evrorio.corelib.service;
using evrorio.corelib.service.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.workspace.archive;

// ReSharper disable once CheckNamespace
namespace evrorio.workspace.explorer
{
    public sealed class FileService : IService
    {
        /// <summary>
        /// Lock for _drives and _fileSystemWatchMaskSet, which are reached from the UI-thread
        /// handlers, the timer tick and whatever thread calls MoveFile or DeleteFile.
        /// </summary>
        private readonly object _guard = new object();
        /// <summary>
        /// SystemIdle priority means a tick is only dispatched when the owning dispatcher has
        /// nothing more urgent to do. The interval and Tick handler are only set by
        /// SetupFileSystemWatch.
        /// </summary>
        private readonly DispatcherTimer _drivePollingTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
        /// <summary>
        /// Snapshot of the drives that were ready at the last change in the drive set. It is used
        /// to recognise drive-root events and to build drive nodes.
        /// </summary>
        private readonly List<DriveInfo> _drives = new List<DriveInfo>();
        /// <summary>
        /// One watcher per watched drive, keyed by DriveInfo.Name, which is the root path such as
        /// C:\ on Windows.
        /// </summary>
        private readonly Dictionary<string, FileSystemWatcher> _fileSystemWatcherMap = new Dictionary<string, FileSystemWatcher>();
        /// <summary>
        /// Full paths currently being moved or deleted by this service. Every watcher handler
        /// returns false for an event on one of these paths.
        /// </summary>
        private readonly HashSet<string> _fileSystemWatchMaskSet = new HashSet<string>();

        /// <summary>
        /// Starts initialization at once and keeps the task in Initialization, so CreateAsync can
        /// await it before handing the instance out.
        /// </summary>
        private FileService()
        {
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// The only way to obtain an instance, because the constructor is private. The returned
        /// service has its timer configured but not yet started.
        /// </summary>
        public static async Task<FileService> CreateAsync()
        {
            var instance = new FileService();
            await instance.Initialization;
            return instance;
        }

        /// <summary>
        /// Runs the timer setup on a thread-pool thread. It only assigns the interval and
        /// subscribes the tick handler.
        /// </summary>
        private Task InitializeAsync()
        {
            return Task.Run(() =>
            {
                SetupFileSystemWatch();
            });
        }

        public Task Initialization { get; }

        /// <summary>
        /// Stops polling and unsubscribes the tick handler. The exit code is not read.
        /// </summary>
        public void Shutdown(int applicationExitCode)
        {
            CleanupFileSystemWatch();
        }

        /// <summary>
        /// Starting twice has no effect. No drive scan runs here, so the first watchers appear on
        /// the first tick, about five seconds later.
        /// </summary>
        public void StartWatch()
        {
            if (!_drivePollingTimer.IsEnabled)
            {
                _drivePollingTimer.Start();
            }
        }

        #region file operator 
        /// <summary>
        /// Raised after the new archive node has already been added to its parent.
        /// </summary>
        public sealed class ArchiveCreatedEventArgs : EventArgs
        {
            public ArchiveViewModel Archive { get; }

            public ArchiveCreatedEventArgs(ArchiveViewModel archive)
            {
                Archive = archive;
            }
        }

        /// <summary>
        /// OldParent, OldIndex and OldLocation are captured before the node is removed, so
        /// listeners can tell where it used to sit in the tree.
        /// </summary>
        public sealed class ArchiveDeletedEventArgs : EventArgs
        {
            public ArchiveViewModel Archive { get; }
            public ArchiveViewModel OldParent { get; }
            public int OldIndex { get; }
            public string OldLocation { get; }

            public ArchiveDeletedEventArgs(ArchiveViewModel archive, ArchiveViewModel oldParent, int oldIndex, string oldLocation)
            {
                Archive = archive;
                OldIndex = oldIndex;
                OldLocation = oldLocation;
                OldParent = oldParent;
            }
        }

        /// <summary>
        /// The names are bare file names. The locations come from Model.MakeLocation before and
        /// after SetName.
        /// </summary>
        public sealed class ArchiveRenamedEventArgs : EventArgs
        {
            public ArchiveViewModel Archive { get; }
            public string OldName { get; }
            public string NewName { get; }
            public string OldLocation { get; }
            public string NewLocation { get; }

            public ArchiveRenamedEventArgs(ArchiveViewModel archive, string oldName, string newName, string oldLocation, string newLocation)
            {
                Archive = archive;
                OldName = oldName;
                NewName = newName;
                OldLocation = oldLocation;
                NewLocation = newLocation;
            }
        }

        /// <summary>
        /// Raised after the new item has already been added to its parent's items.
        /// </summary>
        public sealed class ItemCreatedEventArgs : EventArgs
        {
            public ArchiveItemViewModel Item { get; }

            public ItemCreatedEventArgs(ArchiveItemViewModel item)
            {
                Item = item;
            }
        }

        /// <summary>
        /// As with archives, the parent, index and location are taken before the item is removed.
        /// </summary>
        public sealed class ItemDeletedEventArgs : EventArgs
        {
            public ArchiveItemViewModel Item { get; }
            public ArchiveViewModel OldParent { get; }
            public int OldIndex { get; }
            public string OldLocation { get; }

            public ItemDeletedEventArgs(ArchiveItemViewModel item, ArchiveViewModel oldParent, int oldIndex, string oldLocation)
            {
                Item = item;
                OldIndex = oldIndex;
                OldLocation = oldLocation;
                OldParent = oldParent;
            }
        }

        /// <summary>
        /// Index is the item's position in its parent's Items at the moment of the rename. Items
        /// are not re-sorted after a rename.
        /// </summary>
        public sealed class ItemRenamedEventArgs : EventArgs
        {
            public ArchiveItemViewModel Item { get; }
            public int Index { get; }
            public string OldName { get; }
            public string NewName { get; }
            public string OldLocation { get; }
            public string NewLocation { get; }

            public ItemRenamedEventArgs(ArchiveItemViewModel item, int index, string oldName, string newName, string oldLocation, string newLocation)
            {
                Item = item;
                OldName = oldName;
                NewName = newName;
                OldLocation = oldLocation;
                NewLocation = newLocation;
                Index = index;
            }
        }

        /// <summary>
        /// Every event is raised on the UI thread from the watcher handlers. The created events
        /// pass this service as sender; the deleted and renamed events pass the sender the handler
        /// received, which is a watcher or this service for synthetic events.
        /// </summary>
        public event EventHandler<ArchiveCreatedEventArgs> ArchiveCreated;
        public event EventHandler<ArchiveDeletedEventArgs> ArchiveDeleted;
        public event EventHandler<ArchiveRenamedEventArgs> ArchiveRenamed;

        public event EventHandler<ItemCreatedEventArgs> ItemCreated;
        public event EventHandler<ItemDeletedEventArgs> ItemDeleted;
        public event EventHandler<ItemRenamedEventArgs> ItemRenamed;

        /// <summary>
        /// Moves a file through the Visual Basic FileSystem helper, which can show the shell's
        /// progress and cancel UI. If the source still exists afterwards, the move is treated as
        /// cancelled and OperationCanceledException is thrown, whichever onUserCancel option was
        /// given.
        /// </summary>
        public void MoveFile([NotNull] string sourceFileName, [NotNull] string destinationFileName, Microsoft.VisualBasic.FileIO.UIOption showUI, Microsoft.VisualBasic.FileIO.UICancelOption onUserCancel)
        {
            lock (_guard)
            {
                // Both paths are masked before the move starts, so the delete, create or rename
                // events the move causes are dropped instead of being applied to the tree twice.
                _fileSystemWatchMaskSet.Add(sourceFileName);
                _fileSystemWatchMaskSet.Add(destinationFileName);
            }
            try
            {
                Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(sourceFileName, destinationFileName, showUI, onUserCancel);
                // A finished move leaves no file at the source path, so a source that is still
                // there means the user cancelled or the move did not happen.
                if (File.Exists(sourceFileName))
                {
                    throw new OperationCanceledException();
                }
            }
            finally
            {
                // The mask is cleared even on failure or cancel, otherwise later outside changes
                // to these paths would be ignored for good. The watcher handlers run queued on the
                // UI thread, so the mask is cleared there too, behind the handlers queued for this
                // move. Events that arrive after removal are no longer masked.
                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    lock (_guard)
                    {
                        _fileSystemWatchMaskSet.Remove(sourceFileName);
                        _fileSystemWatchMaskSet.Remove(destinationFileName);
                    }
                }));
            }
        }

        /// <summary>
        /// Deletes or recycles a file with the same masking as MoveFile. Nothing is checked after
        /// the call, so the caller sees whatever DeleteFile itself does on cancel under
        /// onUserCancel.
        /// </summary>
        public void DeleteFile([NotNull] string file, Microsoft.VisualBasic.FileIO.UIOption showUI, Microsoft.VisualBasic.FileIO.RecycleOption recycle, Microsoft.VisualBasic.FileIO.UICancelOption onUserCancel)
        {
            lock (_guard)
            {
                _fileSystemWatchMaskSet.Add(file);
            }
            try
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file, showUI, recycle, onUserCancel);
            }
            finally
            {
                // The mask is removed at Background priority on the UI thread, behind the watcher
                // handlers already queued for this delete, for the same reason as in MoveFile.
                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    lock (_guard)
                    {
                        _fileSystemWatchMaskSet.Remove(file);
                    }
                }));
            }
        }
        #endregion

        #region file system watch
        /// <summary>
        /// Five-second polling interval. The timer stays stopped until StartWatch is called.
        /// </summary>
        private void SetupFileSystemWatch()
        {
            _drivePollingTimer.Interval = TimeSpan.FromSeconds(5.0);
            _drivePollingTimer.Tick += DrivePollingTimer_OnTick;
        }

        /// <summary>
        /// Stops the timer before unsubscribing, so no further tick reaches the handler.
        /// </summary>
        private void CleanupFileSystemWatch()
        {
            _drivePollingTimer.Stop();
            _drivePollingTimer.Tick -= DrivePollingTimer_OnTick;
        }

        /// <summary>
        /// Event handler, so it is async void. Any exception is caught and logged here, because one
        /// escaping an async void method would be rethrown on the dispatcher. If no logger service
        /// is registered, the error is dropped.
        /// </summary>
        private async void DrivePollingTimer_OnTick(object sender, EventArgs e)
        {
            try
            {
                await UpdateDrivesAsync();
            }
            catch (Exception ex)
            {
                ServiceManager.GetInstance<ILoggerService>()?.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Compares the current drive list with the _drives snapshot by drive name. For example,
        /// with _drives {C:\, D:\} and a scan that reports C:\ ready, D:\ not ready and a new E:\
        /// ready, newEnabled is {E:\}, newDisabled is {D:\} and deleted is empty. _drives becomes
        /// {C:\, E:\}, D:\ loses its watcher and gets a synthetic Deleted event, and E:\ gets a
        /// watcher and a synthetic Created event.
        /// </summary>
        private async Task UpdateDrivesAsync()
        {
            // Drives with no root directory cannot be watched and are left out from the start.
            var newDrives = DriveInfo.GetDrives().Where(x => x.DriveType != DriveType.NoRootDirectory).ToArray();
            // A name comparer is needed because GetDrives returns new DriveInfo objects on each
            // call. A drive that is listed but was never ready is neither enabled nor disabled, so
            // it is ignored until it becomes ready.
            var newEnabledDrives = newDrives.Where(x => !_drives.Contains(x, new DriveInfoEqualityComparer()) && x.IsReady).ToArray();
            var newDisabledDrives = newDrives.Where(x => _drives.Contains(x, new DriveInfoEqualityComparer()) && !x.IsReady).ToArray();
            var deletedDrives = _drives.Where(x => !newDrives.Contains(x, new DriveInfoEqualityComparer())).ToArray();
            // The snapshot is only rebuilt when something changed, and it keeps only ready drives.
            // It is rebuilt under the lock because the handlers read it.
            if (newEnabledDrives.Any() || newDisabledDrives.Any() || deletedDrives.Any())
            {
                lock (_guard)
                {
                    _drives.Clear();
                    _drives.AddRange(newDrives.Where(x => x.IsReady));
                }
            }

            /* windows api 不会给 */
            var removedDrives = new List<DriveInfo>(newDisabledDrives);
            // Merges the vanished drives into the not-ready ones, skipping names already present,
            // so each drive is torn down once.
            foreach (var deletedDrive in deletedDrives)
            {
                if (!removedDrives.Contains(deletedDrive, new DriveInfoEqualityComparer()))
                {
                    removedDrives.Add(deletedDrive);
                }
            }
            // For each removed drive, events are switched off before the handlers are unsubscribed
            // and the watcher is disposed, so no callback arrives half-way. A synthetic Deleted
            // event, with the drive name as directory and an empty name, then removes the drive
            // node through the normal delete path.
            foreach (var removedDrive in removedDrives)
            {
                // Only drives that were set up while a Computer node existed have a watcher, so a
                // missing entry is skipped and the synthetic delete is still sent.
                if (_fileSystemWatcherMap.TryGetValue(removedDrive.Name, out var fileSystemWatcher))
                {
                    fileSystemWatcher.EnableRaisingEvents = false;
                    fileSystemWatcher.Changed -= FileSystemWatcherHandler;
                    fileSystemWatcher.Created -= FileSystemWatcherHandler;
                    fileSystemWatcher.Deleted -= FileSystemWatcherHandler;
                    fileSystemWatcher.Renamed -= FileSystemWatcherHandler;
                    fileSystemWatcher.Dispose();
                    _fileSystemWatcherMap.Remove(removedDrive.Name);
                }

                /* 在 FileSystemWatcher 的机制下更新 computer 的 drive 节点. */
                FileSystemWatcherHandler(this, new FileSystemEventArgs(WatcherChangeTypes.Deleted, removedDrive.Name, string.Empty));
            }

            // Drive removals are finished at this point. The rest only handles newly ready drives.
            if (!newEnabledDrives.Any())
            {
                /* no new drives */
                return;
            }

            // New drive nodes hang under the Computer archive. If it is not in the tree, no
            // watchers are created.
            var computerArchive = await ExplorerSearcher.SearchArchiveAsync("Computer");
            if (computerArchive == null)
            {
                return;
            }
            // Waits for Computer's children to finish loading. This way the existing-node check in
            // FileSystemWatcher_OnCreated sees any drive node the load already added and does not
            // add it a second time.
            await computerArchive.Children.TaskCompletion;
            foreach (var driveInfo in newEnabledDrives)
            {
                // Watches the whole drive recursively with an empty filter, which matches every
                // file. The internal buffer is 0x10000, that is 65536 bytes. Handlers are
                // subscribed before EnableRaisingEvents so no early event is missed.
                var fileSystemWatcher = new FileSystemWatcher();
                fileSystemWatcher.Path = driveInfo.Name;
                fileSystemWatcher.Filter = "";
                fileSystemWatcher.IncludeSubdirectories = true;
                fileSystemWatcher.InternalBufferSize = 0x10000;
                fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                fileSystemWatcher.Changed += FileSystemWatcherHandler;
                fileSystemWatcher.Created += FileSystemWatcherHandler;
                fileSystemWatcher.Deleted += FileSystemWatcherHandler;
                fileSystemWatcher.Renamed += FileSystemWatcherHandler;
                fileSystemWatcher.EnableRaisingEvents = true;
                _fileSystemWatcherMap.Add(driveInfo.Name, fileSystemWatcher);
                // Adds the drive node by sending a synthetic Created event through the same
                // handler that real events use.
                FileSystemWatcherHandler(this, new FileSystemEventArgs(WatcherChangeTypes.Created, driveInfo.Name, string.Empty));
            }
        }

        /// <summary>
        /// Can be called on a watcher's thread-pool thread or from the tick. MvvmLight's
        /// CheckBeginInvokeOnUI runs the body directly when already on the UI thread and queues it
        /// otherwise, so every tree change happens on the UI thread. The lambda is async void, so
        /// its own try/catch is the only thing that logs failures. Only events that actually
        /// changed the tree are logged as information.
        /// </summary>
        private void FileSystemWatcherHandler(object sender, FileSystemEventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(async () =>
            {
                try
                {
                    var result = false;
                    switch (e.ChangeType)
                    {
                    case WatcherChangeTypes.Created:
                        result = await FileSystemWatcher_OnCreated(sender, e);
                        break;
                    case WatcherChangeTypes.Changed:
                        result = await FileSystemWatcher_OnChanged(sender, e);
                        break;
                    case WatcherChangeTypes.Deleted:
                        result = await FileSystemWatcher_OnDeleted(sender, e);
                        break;
                    case WatcherChangeTypes.Renamed:
                        // Renamed events always arrive as RenamedEventArgs, which carries the old
                        // path the rename handler needs.
                        result = await FileSystemWatcher_OnRenamed(sender, e as RenamedEventArgs);
                        break;
                    }

                    if (result)
                    {
                        ServiceManager.GetInstance<ILoggerService>()?.LogInformation($"[FILE SYSTEM WATCHER] {e.ChangeType} {e.FullPath}");
                    }
                }
                catch (Exception ex)
                {
                    ServiceManager.GetInstance<ILoggerService>()?.LogError(ex.Message);
                }
            });
        }

        /// <summary>
        /// Adds a node for a path that appeared on disk and returns whether it did. The path is
        /// first classified as a drive, file or folder, then mapped to a node kind. For example,
        /// for D:\photos\x where x has an extension that ArchiveHelper reports as Picture: it is a
        /// File, it becomes an ArchiveItem, and its parent D:\photos is searched. If that parent is
        /// not in the tree, nothing is added.
        /// </summary>
        private async Task<bool> FileSystemWatcher_OnCreated(object sender, FileSystemEventArgs e)
        {
            lock (_guard)
            {
                if (_fileSystemWatchMaskSet.Contains(e.FullPath))
                {
                    return false;
                }
            }

            var fileType = ItemType.Unknown;
            lock (_guard)
            {
                foreach (var driveInfo in _drives)
                {
                    // Comparing both Name and FullPath against the drive name lets this match
                    // synthetic drive events as well as watcher events.
                    if (driveInfo.Name == e.Name || driveInfo.Name == e.FullPath)
                    {
                        fileType = ItemType.Drive;
                        break;
                    }
                }
            }

            // File is checked before Folder. A path that is already gone when the handler runs,
            // such as a short-lived temporary file, stays Unknown and is ignored.
            if (fileType == ItemType.Unknown && Microsoft.VisualBasic.FileIO.FileSystem.FileExists(e.FullPath))
            {
                fileType = ItemType.File;
            }
            if (fileType == ItemType.Unknown && Microsoft.VisualBasic.FileIO.FileSystem.DirectoryExists(e.FullPath))
            {
                fileType = ItemType.Folder;
            }

            if (fileType == ItemType.Unknown)
            {
                return false;
            }

            var itemType = ItemType.Unknown;
            var canCreate = false;
            switch (fileType)
            {
            case ItemType.Folder:
            case ItemType.Drive:
                canCreate = true;
                itemType = ItemType.Archive;
                break;
            case ItemType.File:
                // Files without an extension are never added. The archive-type test comes before
                // the picture test, so an extension that passes both becomes an archive.
                var extension = Path.GetExtension(e.FullPath);
                if (string.IsNullOrWhiteSpace(extension))
                {
                    return false;
                }
                if (!canCreate)
                {
                    if (ArchiveHelper.GetArchiveType(extension) == ArchiveType.File)
                    {
                        canCreate = true;
                        itemType = ItemType.Archive;
                    }
                }
                if (!canCreate)
                {
                    if (ArchiveHelper.GetItemType(extension) == ArchiveItemType.Picture)
                    {
                        canCreate = true;
                        itemType = ItemType.ArchiveItem;
                    }
                }
                break;
            }
            if (!canCreate)
            {
                return false;
            }

            /* parent */
            string parentLocation;
            // Drives always attach to Computer. For other paths a trailing separator is trimmed,
            // so a parent returned as D:\ is searched as D:.
            switch (fileType)
            {
            case ItemType.Drive:
                parentLocation = "Computer";
                break;
            default:
                parentLocation = Microsoft.VisualBasic.FileIO.FileSystem.GetParentPath(e.FullPath);
                if (string.IsNullOrWhiteSpace(parentLocation))
                {
                    return false;
                }
                if (parentLocation.EndsWith("\\"))
                {
                    parentLocation = parentLocation.Remove(parentLocation.Length - 1);
                }
                break;
            }
            if (string.IsNullOrWhiteSpace(parentLocation))
            {
                return false;
            }

            // Only changes inside folders that are already in the tree are applied. Nodes for
            // folders that were never expanded are not built here.
            var searchResult = await ExplorerSearcher.SearchAsync(parentLocation);
            var parent = searchResult?.Archive;
            if (parent == null)
            {
                /* 父文件夹没有递归统计 */
                return false;
            }
            // After the parent's children have loaded, the new path is searched under that parent.
            // If the initial load already picked it up, nothing is added again.
            await parent.Children.TaskCompletion;
            var existing = await ExplorerSearcher.SearchAsync(e.FullPath, parent);
            if (existing != null)
            {
                /* already exist */
                return false;
            }

            switch (itemType)
            {
            case ItemType.Archive:
                {
                    var subarchive = CreateSubarchive(fileType, itemType, e.FullPath, parent);
                    if (subarchive == null)
                    {
                        return false;
                    }
                    ArchiveCreated?.Invoke(this, new ArchiveCreatedEventArgs(subarchive));
                    return true;
                }
            case ItemType.ArchiveItem:
                {
                    var item = CreateItem(fileType, itemType, e.FullPath, parent);
                    if (item == null)
                    {
                        return false;
                    }
                    ItemCreated?.Invoke(this, new ItemCreatedEventArgs(item));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes the times and size of a node that is already in the tree. GetFileInfo returns
        /// a FileInfo, whose Exists is false for a directory, so changes to folders and drive roots
        /// return false here and only file nodes are updated.
        /// </summary>
        private async Task<bool> FileSystemWatcher_OnChanged(object sender, FileSystemEventArgs e)
        {
            lock (_guard)
            {
                if (_fileSystemWatchMaskSet.Contains(e.FullPath))
                {
                    return false;
                }
            }

            var searchResult = await ExplorerSearcher.SearchAsync(e.FullPath);
            if (searchResult == null)
            {
                return false;
            }

            var fileInfo = Microsoft.VisualBasic.FileIO.FileSystem.GetFileInfo(e.FullPath);
            if (!fileInfo.Exists)
            {
                return false;
            }

            if (searchResult.Archive != null)
            {
                var archive = searchResult.Archive;
                archive.SetTime(fileInfo.CreationTime, fileInfo.LastWriteTime);
                archive.SetSize(fileInfo.Length);
                return true;
            }

            else if (searchResult.Item != null)
            {
                var item = searchResult.Item;
                item.SetTime(fileInfo.CreationTime, fileInfo.LastWriteTime);
                item.SetSize(fileInfo.Length);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the node for a deleted path. The parent, index and location are read before
        /// removal because they cannot be found afterwards. The event is only raised when the
        /// parent reports that it removed the node. If archive removal fails, the item branch is
        /// still tried.
        /// </summary>
        private async Task<bool> FileSystemWatcher_OnDeleted(object sender, FileSystemEventArgs e)
        {
            lock (_guard)
            {
                if (_fileSystemWatchMaskSet.Contains(e.FullPath))
                {
                    return false;
                }
            }

            var searchResult = await ExplorerSearcher.SearchAsync(e.FullPath);
            if (searchResult == null)
            {
                return false;
            }

            // The parent is read straight from archive.Parent with no null check.
            if (searchResult.Archive != null)
            {
                var archive = searchResult.Archive;
                var parent = archive.Parent;
                var index = parent.Subarchives.IndexOf(archive);
                var location = archive.Model.MakeLocation();
                if (parent.RemoveSubarchive(archive))
                {
                    ArchiveDeleted?.Invoke(sender, new ArchiveDeletedEventArgs(archive, parent, index, location));
                    return true;
                }
            }

            if (searchResult.Item != null)
            {
                var item = searchResult.Item;
                var parent = item.Parent;
                var index = parent.Items.IndexOf(item);
                var location = item.Model.MakeLocation();
                if (parent.RemoveItem(item))
                {
                    ItemDeleted?.Invoke(sender, new ItemDeletedEventArgs(item, parent, index, location));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles a rename. A masked old path or a masked new path drops the event. If the old
        /// path is in the tree, its node decides the kinds. If not, only the new path on disk is
        /// classified and itemType stays Unknown. In that case a folder or drive rename finds
        /// nothing to rename and returns false, while a file rename can still turn into a create
        /// further down.
        /// </summary>
        private async Task<bool> FileSystemWatcher_OnRenamed(object sender, RenamedEventArgs e)
        {
            lock (_guard)
            {
                if (_fileSystemWatchMaskSet.Contains(e.OldFullPath) || _fileSystemWatchMaskSet.Contains(e.FullPath))
                {
                    return false;
                }
            }

            var oldName = Path.GetFileName(e.OldFullPath);
            var newName = Path.GetFileName(e.FullPath);
            var fileType = ItemType.Unknown;
            var itemType = ItemType.Unknown;
            var searchResult = await ExplorerSearcher.SearchAsync(e.OldFullPath);
            if (searchResult == null)
            {
                lock (_guard)
                {
                    foreach (var driveInfo in _drives)
                    {
                        if (driveInfo.Name == e.Name || driveInfo.Name == e.FullPath)
                        {
                            fileType = ItemType.Drive;
                            break;
                        }
                    }
                }

                if (fileType == ItemType.Unknown && Microsoft.VisualBasic.FileIO.FileSystem.FileExists(e.FullPath))
                {
                    fileType = ItemType.File;
                }
                if (fileType == ItemType.Unknown && Microsoft.VisualBasic.FileIO.FileSystem.DirectoryExists(e.FullPath))
                {
                    fileType = ItemType.Folder;
                }

                if (fileType == ItemType.Unknown)
                {
                    return false;
                }
            }
            else
            {
                if (searchResult.Archive != null)
                {
                    switch (searchResult.Archive.Type)
                    {
                    case ArchiveType.Folder:
                        fileType = ItemType.Folder;
                        break;
                    case ArchiveType.Drive:
                        fileType = ItemType.Drive;
                        break;
                    case ArchiveType.File:
                        fileType = ItemType.File;
                        break;
                    }
                    itemType = ItemType.Archive;
                }
                if (searchResult.Item != null)
                {
                    fileType = ItemType.File;
                    itemType = ItemType.ArchiveItem;
                }
                if (fileType == ItemType.Unknown || itemType == ItemType.Unknown)
                {
                    return false;
                }
            }

            // Renames an archive node and re-sorts its siblings by the last sort used, because a
            // new name can change its position. The old and new locations are read around SetName.
            Func<ArchiveViewModel, bool> renameArchive = archive =>
            {
                if (archive == null)
                {
                    return false;
                }
                var oldLocation = archive.Model.MakeLocation();
                archive.SetName(newName);
                var newLocation = archive.Model.MakeLocation();
                var parent = archive.Parent;
                if (parent.LastSubarchivesSortDescription.HasValue)
                {
                    parent.SortSubarchives(parent.LastSubarchivesSortDescription.Value, true);
                }
                ArchiveRenamed?.Invoke(sender, new ArchiveRenamedEventArgs(archive, oldName, newName, oldLocation, newLocation));
                return true;
            };

            // Renames an item. Its index is read before SetName; items are not re-sorted.
            Func<ArchiveItemViewModel, bool> renameItem = item =>
            {
                if (item == null)
                {
                    return false;
                }
                var index = item.Parent.Items.IndexOf(item);
                var oldLocation = item.Model.MakeLocation();
                item.SetName(newName);
                var newLocation = item.Model.MakeLocation(); 
                ItemRenamed?.Invoke(sender, new ItemRenamedEventArgs(item, index, oldName, newName, oldLocation, newLocation));
                return true;
            };

            // Decides by extension whether a file rename keeps, loses or gains a node. Same
            // tracked extension (compared in lower case): a plain rename. Tracked to a different
            // or untracked extension: the old node is removed through FileSystemWatcher_OnDeleted.
            // Untracked to tracked: the new path goes through FileSystemWatcher_OnCreated.
            // Untracked to untracked: ignored.
            switch (fileType)
            {
            case ItemType.Drive:
            case ItemType.Folder:
                return renameArchive(searchResult?.Archive);
            case ItemType.File:
                var oldExtension = Path.GetExtension(oldName)?.ToLower();
                // An extension counts as tracked when ArchiveHelper reports it as an archive file
                // or as any known item type. That is wider than the picture-only rule in
                // FileSystemWatcher_OnCreated.
                var oldExtensionIsArchive = (!string.IsNullOrWhiteSpace(oldExtension)) && (ArchiveHelper.GetArchiveType(oldExtension) == ArchiveType.File || ArchiveHelper.GetItemType(oldExtension) != ArchiveItemType.Unknown);
                var newExtension = Path.GetExtension(newName)?.ToLower();
                var newExtensionIsArchive = (!string.IsNullOrWhiteSpace(newExtension)) && (ArchiveHelper.GetArchiveType(newExtension) == ArchiveType.File || ArchiveHelper.GetItemType(newExtension) != ArchiveItemType.Unknown);
                WatcherChangeTypes? changeTypes;
                if (oldExtensionIsArchive)
                {
                    if (newExtensionIsArchive)
                    {
                        if (oldExtension.Equals(newExtension))
                        {
                            changeTypes = WatcherChangeTypes.Renamed;
                        }
                        else
                        {
                            changeTypes = WatcherChangeTypes.Deleted;
                        }
                    }
                    else
                    {
                        changeTypes = WatcherChangeTypes.Deleted;
                    }
                }
                else
                {
                    if (newExtensionIsArchive)
                    {
                        changeTypes = WatcherChangeTypes.Created;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (changeTypes.HasValue)
                {
                    switch (changeTypes.Value)
                    {
                    case WatcherChangeTypes.Created:
                        // The event is rebuilt from the directory and file name so that its
                        // FullPath is the new path. The called handler runs its own mask and
                        // existence checks again, and gets this service as sender.
                        return await FileSystemWatcher_OnCreated(this, new FileSystemEventArgs(changeTypes.Value, Path.GetDirectoryName(e.FullPath), newName));
                    case WatcherChangeTypes.Deleted:
                        // Built from the old directory and old name, so
                        // FileSystemWatcher_OnDeleted searches for the node at its old location.
                        return await FileSystemWatcher_OnDeleted(this, new FileSystemEventArgs(changeTypes.Value, Path.GetDirectoryName(e.OldFullPath), oldName));
                    case WatcherChangeTypes.Renamed:
                        switch (itemType)
                        {
                        case ItemType.Archive:
                            return renameArchive(searchResult?.Archive);
                        case ItemType.ArchiveItem:
                            return renameItem(searchResult?.Item);
                        }
                        break;
                    }
                }
                break;
            }
            return false;
        }

        /// <summary>
        /// Holds two separate kinds of value. File, Folder and Drive describe what the path is on
        /// disk; Archive and ArchiveItem describe which kind of tree node it becomes.
        /// </summary>
        private enum ItemType
        {
            Unknown,
            File,
            Folder,
            Drive,
            Archive,
            ArchiveItem,
        }

        /// <summary>
        /// Builds the archive view model for a new path, adds it to parent and returns it, or
        /// returns null if no model was built. A drive is only built when its exact name is in
        /// _drives. The Archive constructor's final flag is true only for archive files, which also
        /// get their size filled in.
        /// </summary>
        private ArchiveViewModel CreateSubarchive(ItemType fileType, ItemType itemType, [NotNull] string location, [NotNull] ArchiveViewModel parent)
        {
            ArchiveViewModel archive = null;
            switch (fileType)
            {
            case ItemType.Drive:
                lock (_guard)
                {
                    foreach (var info in _drives)
                    {
                        if (info.Name == location)
                        {
                            DirectoryInfo directoryInfo = info.RootDirectory;
                            Archive model = new Archive(info.Name, directoryInfo.CreationTime, directoryInfo.LastWriteTime, parent.Model, false); ;
                            archive = new ArchiveViewModel(ArchiveType.Drive, model) { Parent = parent };
                            break;
                        }
                    }
                }
                break;
            case ItemType.Folder:
                var fileInfo = Microsoft.VisualBasic.FileIO.FileSystem.GetFileInfo(location);
                {
                    var model = new Archive(fileInfo.Name, fileInfo.CreationTime, fileInfo.LastWriteTime, parent.Model, false);
                    archive = new ArchiveViewModel(ArchiveType.Folder, model) { Parent = parent };
                    break;
                }

            case ItemType.File:
                if (itemType == ItemType.Archive) /* 压缩包文件 */
                {
                    var archiveFileInfo = Microsoft.VisualBasic.FileIO.FileSystem.GetFileInfo(location);
                    var model = new Archive(archiveFileInfo.Name, archiveFileInfo.CreationTime, archiveFileInfo.LastWriteTime, parent.Model, true)
                    {
                        Size = archiveFileInfo.Length,
                    };
                    archive = new ArchiveViewModel(ArchiveType.File, model) { Parent = parent };
                }
                break;
            }

            if (archive != null)
            {
                // The re-sort runs only when the parent reports that it accepted the child, and
                // only if the parent has been sorted before. It uses that last sort description so
                // the new node lands in sorted order.
                if (parent.AddSubarchive(archive))
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        if (parent.LastSubarchivesSortDescription.HasValue)
                        {
                            parent.SortSubarchives(parent.LastSubarchivesSortDescription.Value, true);
                        }
                    });
                }
            }
            return archive;
        }

        /// <summary>
        /// Builds and adds an item for a file node. Only files that still exist and whose extension
        /// ArchiveHelper reports as Picture get an item; anything else returns null. The result of
        /// AddItem is not checked and the items are not re-sorted.
        /// </summary>
        private ArchiveItemViewModel CreateItem(ItemType fileType, ItemType itemType, [NotNull] string location, [NotNull] ArchiveViewModel parent)
        {
            ArchiveItemViewModel item = null;

            switch (fileType)
            {
            case ItemType.File:
                if (itemType == ItemType.ArchiveItem) /* 压缩包项目（目前只有图片是） */
                {
                    var fileInfo = Microsoft.VisualBasic.FileIO.FileSystem.GetFileInfo(location);
                    if (fileInfo.Exists)
                    {
                        var model = new ArchiveItem(parent.Model, fileInfo.Name, fileInfo.Length, fileInfo.CreationTime, fileInfo.LastWriteTime, true);
                        var type = ArchiveHelper.GetItemType(Path.GetExtension(location));
                        switch (type)
                        {
                        case ArchiveItemType.Picture:
                            item = new ArchiveItemViewModel(ArchiveItemType.Picture, parent, model);
                            break;
                        }
                    }
                }
                break;
            }

            if (item != null)
            {
                parent.AddItem(item);
            }

            return item;
        }

        /// <summary>
        /// Treats two drives as equal when their names match under ordinal, case-sensitive string
        /// equality. It is only passed to Contains in UpdateDrivesAsync.
        /// </summary>
        private sealed class DriveInfoEqualityComparer : IEqualityComparer<DriveInfo>
        {
            public bool Equals(DriveInfo x, DriveInfo y)
            {
                return x.Name.Equals(y.Name);
            }

            public int GetHashCode(DriveInfo obj)
            {
                return obj.GetHashCode();
            }
        }
        #endregion
    }
}

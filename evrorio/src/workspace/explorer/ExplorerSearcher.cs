/*
 * Finds the node in the explorer tree whose location or name equals a target path, walking the
 * tree depth first from the explorer's root collection. SetExplorer stores the view model that the
 * parameterless searches start from, so it must be called first; until then those searches return
 * null. At each level the search awaits the node's children task before reading them. It does not
 * descend into a drive, folder or file whose location is not a prefix of the target, which keeps
 * unrelated branches from being loaded. One variant returns only archives, one returns only items,
 * and SearchAsync returns either, wrapped in an ExplorerSearchResult.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using evrorio.annotations;
using evrorio.configuration;

namespace evrorio.workspace.explorer
{
    public static class ExplorerSearcher
    {
        /// <summary>
        /// Shared by every parameterless search. It is set by SetExplorer and read without any
        /// locking.
        /// </summary>
        private static ExplorerViewModel _Explorer;

        public static void SetExplorer(ExplorerViewModel explorer)
        {
            _Explorer = explorer;
        }

        /// <summary>
        /// Tries each root archive in order and returns the first hit. Returns null when no
        /// explorer is set or nothing matches.
        /// </summary>
        public static async Task<ArchiveViewModel> SearchArchiveAsync([NotNull] string target)
        {
            if (_Explorer?.Root == null)
            {
                return null;
            }
            foreach (var archive in _Explorer.Root)
            {
                var result = await SearchArchiveAsync(target, archive);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public static async Task<ArchiveItemViewModel> SearchItemAsync([NotNull] string target)
        {
            if (_Explorer?.Root == null)
            {
                return null;
            }
            foreach (var archive in _Explorer.Root)
            {
                var result = await SearchItemAsync(target, archive);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// A node whose children are null ends its branch with null. A Computer node matches by
        /// Name and otherwise searches all of its subarchives. A drive, folder or file matches by
        /// its full location and is entered only when that location is a prefix of the target.
        /// </summary>
        public static async Task<ArchiveViewModel> SearchArchiveAsync([NotNull] string target, [NotNull] ArchiveViewModel current)
        {
            if (current.IsNullChildren)
            {
                return null;
            }
            switch (current.Type)
            {
                case ArchiveType.Computer:
                {
                    // Awaits the children's completion task so that Subarchives is read only after
                    // it finishes.
                    await current.Children.TaskCompletion;
                    if (target == current.Name)
                    {
                        return current;
                    }
                    // ReadOnlyCollection is a read-only wrapper around the list, not a copy.
                    var subArchives = new ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                    foreach (var subArchive in subArchives)
                    {
                        var result = await SearchArchiveAsync(target, subArchive);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    break;
                }
                case ArchiveType.Drive:
                case ArchiveType.Folder:
                case ArchiveType.File:
                    // For example, with target "C:\Data\a.txt", a node at "C:\Data" passes the
                    // prefix test and is searched. A node at "D:\" is skipped without awaiting its
                    // children.
                    var currentLocation = current.Model.MakeLocation();
                    if (target.StartsWith(currentLocation))
                    {
                        await current.Children.TaskCompletion;
                        if (target == currentLocation)
                        {
                            return current;
                        }
                        var subArchives = new ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                        foreach (var subArchive in subArchives)
                        {
                            var result = await SearchArchiveAsync(target, subArchive);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Items are matched by Name against the part of the target that follows this node's
        /// location. Only an item directly inside this node can match here; deeper items are found
        /// by recursing into subarchives.
        /// </summary>
        public static async Task<ArchiveItemViewModel> SearchItemAsync([NotNull] string target, [NotNull] ArchiveViewModel current)
        {
            if (current.IsNullChildren)
            {
                return null;
            }
            switch (current.Type)
            {
                case ArchiveType.Computer:
                {
                    await current.Children.TaskCompletion;
                    var subArchives = new ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                    foreach (var subArchive in subArchives)
                    {
                        var result = await SearchItemAsync(target, subArchive);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    break;
                }
                case ArchiveType.Drive:
                case ArchiveType.Folder:
                case ArchiveType.File:
                    var currentLocation = current.Model.MakeLocation();
                    if (target.StartsWith(currentLocation))
                    {
                        await current.Children.TaskCompletion;
                        // Traces: target "C:\Data\a.txt" with location "C:\Data" gives "\a.txt",
                        // trimmed to "a.txt" below. Target "C:\a.txt" with location "C:\" gives
                        // "a.txt" directly, and the else branch leaves it unchanged.
                        var relativeTarget = target.Substring(currentLocation.Length);
                        if (string.IsNullOrWhiteSpace(relativeTarget) == false && relativeTarget.StartsWith("\\"))
                        {
                            relativeTarget = relativeTarget.Substring(1);
                        }
                        else if (currentLocation.EndsWith("\\") == false)
                        {
                            // No separator follows the location: target is a sibling such as
                            // "C:\Database" for "C:\Data", so no item here matches.
                            relativeTarget = null;
                        }
                        // When relativeTarget still holds deeper segments, such as "sub\a.txt", no
                        // direct item's name is expected to equal it, and the search moves on to
                        // the subarchives.
                        var items = new ReadOnlyCollection<ArchiveItemViewModel>(current.Items);
                        foreach (var item in items)
                        {
                            if (item.Name == relativeTarget)
                            {
                                return item;
                            }
                        }
                        // Children get the full target, not the relative one, because each child
                        // applies its own prefix test again.
                        var subArchives = new ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                        foreach (var subArchive in subArchives)
                        {
                            var result = await SearchItemAsync(target, subArchive);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no explorer is set. Otherwise returns the first match found across the
        /// root archives, in order.
        /// </summary>
        public static async Task<ExplorerSearchResult> SearchAsync([NotNull] string target)
        {
            if (_Explorer == null)
            {
                return null;
            }
            foreach (var archive in new ReadOnlyCollection<ArchiveViewModel>(_Explorer.Root))
            {
                var result = await SearchAsync(target, archive);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps the target in a request for the private recursive overload.
        /// </summary>
        public static Task<ExplorerSearchResult> SearchAsync([NotNull] string target, [NotNull] ArchiveViewModel origination)
        {
            return SearchAsync(new ExplorerSearchRequest(target), origination);
        }

        /// <summary>
        /// Tests the node's own location before checking IsNullChildren, so a node with null
        /// children can still match itself by exact path. After that it follows the same Computer
        /// and prefix rules as the searches above, returning either an archive or an item.
        /// </summary>
        private static async Task<ExplorerSearchResult> SearchAsync([NotNull] ExplorerSearchRequest request, [NotNull] ArchiveViewModel current)
        {
            // Model is null-checked here. A node without a Model skips this match, and in the
            // drive/folder/file branch it is not searched further.
            var currentLocation = current.Model?.MakeLocation();
            if (currentLocation != null && request.Target == currentLocation)
            {
                return new ExplorerSearchResult(current);
            }
            if (current.IsNullChildren)
            {
                return null;
            }
            switch (current.Type)
            {
                case ArchiveType.Computer:
                {
                    await current.Children.TaskCompletion;
                    if (request.Target == current.Name)
                    {
                        return new ExplorerSearchResult(current);
                    }
                    var subArchives = new ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                    foreach (var subArchive in subArchives)
                    {
                        var result = await SearchAsync(request, subArchive);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    break;
                }
                case ArchiveType.Drive:
                case ArchiveType.Folder:
                case ArchiveType.File:
                    if (currentLocation == null)
                    {
                        break;
                    }
                    if (request.Target.StartsWith(currentLocation))
                    {
                        await current.Children.TaskCompletion;
                        if (request.Target == currentLocation)
                        {
                            return new ExplorerSearchResult(current);
                        }
                        var relativeTarget = request.Target.Substring(currentLocation.Length);
                        if (string.IsNullOrWhiteSpace(relativeTarget) == false && relativeTarget.StartsWith("\\"))
                        {
                            relativeTarget = relativeTarget.Substring(1);
                        }
                        else if (currentLocation.EndsWith("\\") == false)
                        {
                            // No separator follows the location: target is a sibling such as
                            // "C:\Database" for "C:\Data", so no item here matches.
                            relativeTarget = null;
                        }
                        var items = new ReadOnlyCollection<ArchiveItemViewModel>(current.Items);
                        for (var i = 0; i < items.Count; i += 1)
                        {
                            var item = items[i];
                            if (item.Name == relativeTarget)
                            {
                                return new ExplorerSearchResult(item);
                            }
                        }
                        var subArchives = new ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                        foreach (var subArchive in subArchives)
                        {
                            var result = await SearchAsync(request, subArchive);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                    }
                    break;
            }
            return null;
        }
    }

    /// <summary>
    /// Immutable holder for the target path, passed unchanged down the recursion.
    /// </summary>
    public sealed class ExplorerSearchRequest
    {
        [NotNull]
        public string Target { get; }
        public ExplorerSearchRequest([NotNull] string target)
        {
            Target = target;
        }
    }

    /// <summary>
    /// Each public constructor sets exactly one of Archive or Item and leaves the other null.
    /// </summary>
    public sealed class ExplorerSearchResult
    {
        [CanBeNull]
        public ArchiveViewModel Archive { get; }

        [CanBeNull]
        public ArchiveItemViewModel Item { get; }

        public ExplorerSearchResult([NotNull] ArchiveViewModel archive) : this(archive, null) { }

        public ExplorerSearchResult([NotNull] ArchiveItemViewModel item) : this(null, item) { }

        private ExplorerSearchResult([CanBeNull] ArchiveViewModel archive, [CanBeNull] ArchiveItemViewModel item)
        {
            Archive = archive;
            Item = item;
        }
    }
}

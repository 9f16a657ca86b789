/*
 * Finds and selects archive nodes in the explorer tree, either by walking toward a target path or
 * by stepping to the previous or next archive next to a given one. Each path works through
 * explorer and item-list view models held in static fields, so a setter must run before any search
 * that reads them. Every search awaits each node's child loading before it reads Subarchives or
 * Items, and it expands and selects nodes along the way as a side effect. A result holds the
 * archive that was reached plus an optional item and its index, and null means nothing matched.
 * Two generations of the API sit side by side, with the original classes marked obsolete and the
 * ones ending in 2 handling more cases.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.baselib.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.corelib.service;

namespace evrorio.workspace.explorer
{
    [Obsolete]
    public static class ExplorerBringer
    {
        /// <summary>
        /// Shared by every call to the obsolete bringer and read without a null check, so SetSource
        /// must be called before a Move request.
        /// </summary>
        private static ExplorerViewModel _Explorer;
        public static void SetSource([NotNull]ExplorerViewModel explorer)
        {
            _Explorer = explorer;
        }

        /// <summary>
        /// Move searches each root archive depth-first and returns the first match. Back and Next
        /// step among the siblings of request.Root and fall back to the parent when there is no
        /// sibling in that direction, so they return null once an archive with no parent is
        /// reached.
        /// </summary>
        public static async Task<ExplorerBringResult> BringIntoViewAsync([NotNull]ExplorerBringRequest request)
        {
            switch (request.Mode)
            {
                case ExplorerBringMode.Move:
                    foreach (var subarchive in _Explorer.Root) {
                        var result = await BringIntoViewAsync(request, subarchive);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    break;

                case ExplorerBringMode.Back:
                    {
                        var origination = request.Root;
                        var parent = origination.Parent;
                        if (parent != null)
                        {
                            var index = parent.Subarchives.IndexOf(origination);
                            // Example: if Root is the third child at index 2, the search goes to
                            // the child at index 1 and descends to its last subarchive.
                            var nextArchiveIndex = index - 1;
                            if (nextArchiveIndex < 0)
                            {
                                // There is no earlier sibling, so the search repeats one level up:
                                // the result comes from the parent's previous sibling or a higher
                                // one, never from the parent itself.
                                return await BringIntoViewAsync(ExplorerBringRequest.CreateModeBack(parent));
                            }
                            return await BringIntoViewAsync(request, parent.Subarchives[nextArchiveIndex]);
                        }
                    }
                    break;

                case ExplorerBringMode.Next:
                    {
                        var origination = request.Root;
                        var parent = origination.Parent;
                        if (parent != null)
                        {
                            var index = parent.Subarchives.IndexOf(origination);
                            var nextArchiveIndex = index + 1;
                            if (nextArchiveIndex < parent.Subarchives.Count)
                            {
                                return await BringIntoViewAsync(request, parent.Subarchives[nextArchiveIndex]);
                            }
                            // Past the last sibling, so the search moves to the parent's next
                            // sibling, repeating upward until a level has one.
                            return await BringIntoViewAsync(ExplorerBringRequest.CreateModeNext(parent));
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Handles one archive for the mode in the request. Move either matches here or recurses
        /// into the children whose location prefixes the target. Back and Next descend to the
        /// deepest last or first subarchive.
        /// </summary>
        private static async Task<ExplorerBringResult> BringIntoViewAsync([NotNull]ExplorerBringRequest request, [NotNull]ArchiveViewModel current)
        {
            switch (request.Mode)
            {
                case ExplorerBringMode.Move:
                    {
                        var target = request.TargetItem;
                        // For a file target, the archive to match is the folder that holds it.
                        // Example: "C:\Data\a.txt" matches the archive at "C:\Data", and the item
                        // "a.txt" is then looked up there.
                        var targetLocation = System.IO.Path.GetDirectoryName(target);
                        if (request.IsFileArchive)
                        {
                            // When the target is itself a file archive, the whole path must equal
                            // the archive's location.
                            targetLocation = target;
                        }
                        // An archive with no model compares as the empty string, and every target
                        // starts with it, so such nodes are always descended into.
                        var currentLocation = current.Model?.MakeLocation() ?? string.Empty;
                        if (targetLocation == currentLocation)
                        {
                            // Children must finish loading before Items is read below, and loading
                            // again after IsExpanded is set because expanding a file archive can
                            // start a new load.
                            await current.Children.TaskCompletion;
                            // When bringing is disabled, the match is still reported, but the
                            // selection and expansion state of the tree are left alone.
                            if (!request.IsBringDisabled)
                            {
                                current.IsSelected = true;
                                if (request.IsFileArchive)
                                {
                                    current.IsExpanded = true;
                                    await current.Children.TaskCompletion;
                                }
                            }
                            var items = current.Children.Result.Items;
                            var selectItem = (ArchiveItemViewModel)null;
                            var selectItemIndex = -1;

                            // The item search is a linear scan with an exact name comparison, so
                            // the first item with a matching name wins, and selectItem stays null
                            // with index -1 when none matches.
                            if (items.Count > 0)
                            {
                                var fileName = System.IO.Path.GetFileName(target);
                                for (var i = 0; i < items.Count; i++)
                                {
                                    var item = items[i];
                                    if (item.Name == fileName)
                                    {
                                        selectItem = item;
                                        selectItemIndex = i;
                                        break;
                                    }
                                }
                            }

                            return new ExplorerBringResult(current, selectItem, selectItemIndex);
                        }
                        else
                        {
                            await current.Children.TaskCompletion;

                            // カレントがターゲットを含んでいるか?
                            if (target.StartsWith(currentLocation))
                            {
                                // Even with bringing disabled, a file-archive request still
                                // expands each ancestor, so the children that are about to be
                                // searched exist.
                                if (request.IsFileArchive || !request.IsBringDisabled)
                                {
                                    current.IsExpanded = true;
                                }
                                await current.Children.TaskCompletion;

                                ServiceManager.GetInstance<ILoggerService>().LogInformation(string.Format("BRING ! {0} => {1}", target, currentLocation));

                                // The first subarchive that returns a result ends the search.
                                // Siblings whose locations do not prefix the target return null
                                // from the branch above.
                                foreach (var subarchive in current.Children.Result.Subarchives)
                                {
                                    var result = await BringIntoViewAsync(request, subarchive);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case ExplorerBringMode.Back:
                    {
                        await current.Children.TaskCompletion;
                        // Back descends to the last child at each level, which is the node just
                        // before the original one in a depth-first order of the tree.
                        var backArchived = current.Subarchives.LastOrDefault();
                        if (backArchived != null)
                        {
                            current.IsExpanded = true;
                            return await BringIntoViewAsync(request, backArchived);
                        }
                        else
                        {
                            // A leaf was reached, so it is selected and returned without an item
                            // (-1).
                            current.IsSelected = true;
                            return new ExplorerBringResult(current, null, -1);
                        }
                    }

                case ExplorerBringMode.Next:
                    {
                        await current.Children.TaskCompletion;
                        // Next descends to the first child at each level. This recursion expands
                        // each level but, unlike the Move path, it does not check the
                        // bring-disabled flag.
                        var nextArchived = current.Subarchives.FirstOrDefault();
                        if (nextArchived != null)
                        {
                            current.IsExpanded = true;
                            return await BringIntoViewAsync(request, nextArchived);
                        }
                        else
                        {
                            current.IsSelected = true;
                            return new ExplorerBringResult(current, null, -1);
                        }
                    }
            }

            return null;
        }
    }

    [Obsolete]
    public sealed class ExplorerBringRequest
    {
        /// <summary>
        /// Move requests carry no root because the obsolete bringer starts from the explorer's
        /// roots.
        /// </summary>
        [NotNull]public static ExplorerBringRequest CreateModeMove([NotNull]string targetItem, bool isBringDisabled = false, bool isFileArchive = false)
        {
            return new ExplorerBringRequest(ExplorerBringMode.Move, null, targetItem, isBringDisabled, isFileArchive);
        }

        /// <summary>
        /// Back and Next carry the starting archive as Root and no target path.
        /// </summary>
        [NotNull]public static ExplorerBringRequest CreateModeBack([NotNull]ArchiveViewModel archive)
        {
            return new ExplorerBringRequest(ExplorerBringMode.Back, archive, null);
        }

        [NotNull]public static ExplorerBringRequest CreateModeNext([NotNull]ArchiveViewModel archive)
        {
            return new ExplorerBringRequest(ExplorerBringMode.Next, archive, null);
        }

        public ExplorerBringMode Mode { get; }
        [CanBeNull]public ArchiveViewModel Root { get; }
        [CanBeNull]public string TargetItem { get; }
        public bool IsBringDisabled { get; }
        public bool IsFileArchive{ get; }

        /// <summary>
        /// Fields are set once here and never change. Root is read by Back and Next, and TargetItem
        /// is read only by Move.
        /// </summary>
        public ExplorerBringRequest(ExplorerBringMode mode, ArchiveViewModel root, string targetItem, bool isBringDisabled = false, bool isFileArchive = false)
        {
            Mode = mode;
            Root = root;
            TargetItem = targetItem;
            IsBringDisabled = isBringDisabled;
            IsFileArchive = isFileArchive;
        }
    }

    [Obsolete]
    public sealed class ExplorerBringResult
    {
        [NotNull]public ArchiveViewModel Archive { get; }
        [CanBeNull]public ArchiveItemViewModel SelectItem { get; }
        /// <summary>
        /// Position of SelectItem in the archive's item list, or -1 when no item was selected.
        /// </summary>
        public int SelectItemIndex { get; }

        public ExplorerBringResult([NotNull]ArchiveViewModel archive, [CanBeNull]ArchiveItemViewModel selectItem, int selectItemIndex)
        {
            Archive = archive;
            SelectItem = selectItem;
            SelectItemIndex = selectItemIndex;
        }
    }


    public static class ExplorerBringer2
    {
        /// <summary>
        /// Read only by Move, which returns null while this is unset.
        /// </summary>
        private static ExplorerViewModel _Explorer;
        /// <summary>
        /// Optional: when set and it has a sort description, Move sorts each archive's items with
        /// it before searching.
        /// </summary>
        private static ItemListViewModel _ItemList;

        public static void SetExplorer([NotNull]ExplorerViewModel explorer)
        {
            _Explorer = explorer;
        }

        public static void SetItemList([NotNull]ItemListViewModel itemList)
        {
            _ItemList = itemList;
        }

        /// <summary>
        /// With isTargetSelect false, the matching archive is found and expanded along the way but
        /// not selected.
        /// </summary>
        public static Task<ExplorerBringResult2> BringIntoMoveAsync([NotNull]string target, bool isTargetSelect = true)
        {
            return BringIntoViewAsync(new ExplorerBringRequest2(ExplorerBringMode2.Move, null, target, isTargetSelect));
        }

        /// <summary>
        /// Steps to the archive before origination in the tree, descending to the deepest last
        /// child.
        /// </summary>
        public static Task<ExplorerBringResult2> BringIntoBackAsync([NotNull]ArchiveViewModel origination)
        {
            return BringIntoViewAsync(new ExplorerBringRequest2(ExplorerBringMode2.Back, origination, null));
        }

        public static Task<ExplorerBringResult2> BringIntoNextAsync([NotNull]ArchiveViewModel origination)
        {
            return BringIntoViewAsync(new ExplorerBringRequest2(ExplorerBringMode2.Next, origination, null));
        }


        /// <summary>
        /// Dispatches on mode. Move needs the explorer, but Back and Next only need
        /// request.Origination, so they also work before SetExplorer is called.
        /// </summary>
        private static async Task<ExplorerBringResult2> BringIntoViewAsync([NotNull]ExplorerBringRequest2 request)
        {
            switch (request.Mode)
            {
                case ExplorerBringMode2.Move:
                    {
                        if (_Explorer == null) { return null; }
                        // Roots are searched in order, and the first non-null result is returned.
                        foreach (var subarchive in new System.Collections.ObjectModel.ReadOnlyCollection<ArchiveViewModel>(_Explorer.Root)) {
                            var result = await BringIntoMoveAsync(request, subarchive);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                    }
                    break;

                case ExplorerBringMode2.Back:
                    {
                        var origination = request.Origination;
                        var parent = origination.Parent;
                        if (parent != null)
                        {
                            // Waiting for the parent's children makes sure Subarchives is loaded
                            // before origination's index is looked up in it.
                            await parent.Children.TaskCompletion;
                            var index = parent.Subarchives.IndexOf(origination);
                            var previousIndex = index - 1;
                            if (previousIndex < 0)
                            {
                                // With no earlier sibling, Back repeats from the parent, so it
                                // lands in the parent's previous sibling or higher and returns
                                // null at a root.
                                return await BringIntoBackAsync(parent);
                            }
                            return await BringIntoBackAsync(request, parent.Subarchives[previousIndex]);
                        }
                    }
                    break;

                case ExplorerBringMode2.Next:
                    {
                        var origination = request.Origination;
                        var parent = origination.Parent;
                        if (parent != null)
                        {
                            await parent.Children.TaskCompletion;
                            var index = parent.Subarchives.IndexOf(origination);
                            var nextIndex = index + 1;
                            // Example: a parent with three subarchives and origination at index 2
                            // gives nextIndex 3, so the search climbs to the parent's next
                            // sibling.
                            if (nextIndex >= parent.Subarchives.Count)
                            {
                                return await BringIntoNextAsync(parent);
                            }
                            return await BringIntoNextAsync(request, parent.Subarchives[nextIndex]);
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Walks down the tree toward request.Target. Computer nodes are always searched. Drive,
        /// folder and file nodes are searched only when their location is a string prefix of the
        /// target, and any other type ends the branch.
        /// </summary>
        private static async Task<ExplorerBringResult2> BringIntoMoveAsync([NotNull]ExplorerBringRequest2 request, [NotNull]ArchiveViewModel current)
        {
            switch (current.Type)
            {
                case ArchiveType.Computer:
                    {
                        // A computer node has no location to compare, so it is expanded and every
                        // child is tried in order.
                        current.IsExpanded = true;
                        await current.Children.TaskCompletion;
                        var subarchives = new System.Collections.ObjectModel.ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                        foreach (var subarchive in subarchives)
                        {
                            var result = await BringIntoMoveAsync(request, subarchive);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                        return null;
                    }

                case ArchiveType.Drive:
                case ArchiveType.Folder:
                case ArchiveType.File:
                    {
                        // A plain string prefix test, so it is case-sensitive and also matches
                        // siblings that share a prefix, such as "C:\Data2\x" under "C:\Data". The
                        // separator check below handles those siblings.
                        var currentLocation = current.Model.MakeLocation();
                        if (request.Target.StartsWith(currentLocation))
                        {
                            current.IsExpanded = true;
                            await current.Children.TaskCompletion;

                            // Sorting comes before the item scan, so the index returned is a
                            // position in the sorted order.
                            var itemList = ExplorerBringer2._ItemList;
                            if (itemList?.SortDescription != null)
                            {
                                current.SortItems(itemList.SortDescription.Value, false);
                            }

                            // The target is this archive itself: the archive is returned together
                            // with its first item, index 0, or with null and -1 when it has no
                            // items.
                            if (request.Target == currentLocation)
                            {
                                var first = current.Items.FirstOrDefault();
                                var firstIndex = first != null ? 0 : -1;

                                if (request.IsTargetSelect)
                                {
                                    current.IsSelected = true;
                                }
                                return new ExplorerBringResult2(current, first, firstIndex);
                            }

                            // The rest of the path after this location. Example: target
                            // "C:\Data\Sub\a.txt" at "C:\Data" gives "\Sub\a.txt", which is
                            // trimmed to "Sub\a.txt". That matches no item here, so the search
                            // goes on into "C:\Data\Sub", where the rest of the path is "a.txt".
                            var subLocateKey = request.Target.Substring(currentLocation.Length);
                            // A location that already ends in a separator, such as "C:\", leaves
                            // no leading separator to strip, so the remainder is kept as it is.
                            if (!string.IsNullOrWhiteSpace(subLocateKey) && subLocateKey.StartsWith(@"\"))
                            {
                                subLocateKey = subLocateKey.Substring(1);
                            }
                            else if (!currentLocation.EndsWith(@"\"))
                            {
                                // No separator follows the location: the target is a sibling
                                // such as "C:\Data2", so no item here matches.
                                subLocateKey = null;
                            }

                            // Only direct items can match, because a remainder that still contains
                            // a separator never equals a single item name.
                            var items = new System.Collections.ObjectModel.ReadOnlyCollection<ArchiveItemViewModel>(current.Items);
                            for (var i = 0; i < items.Count; i++)
                            {
                                var item = items[i];
                                if (item.Name == subLocateKey)
                                {
                                    if (request.IsTargetSelect)
                                    {
                                        current.IsSelected = true;
                                    }
                                    return new ExplorerBringResult2(current, item, i);
                                }
                            }

                            // No direct item matched, so the target lies deeper. Each subarchive
                            // is tried in turn and rejects the target through its own prefix test.
                            var subarchives = new System.Collections.ObjectModel.ReadOnlyCollection<ArchiveViewModel>(current.Subarchives);
                            foreach (var subarchive in subarchives)
                            {
                                var result = await BringIntoMoveAsync(request, subarchive);
                                if (result != null)
                                {
                                    return result;
                                }
                            }

                            // Nothing below this archive matched, so the caller goes on to the
                            // next sibling.
                            return null;
                        }
                        else
                        {
                            return null;
                        }
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// This is the recursive descent of the obsolete bringer written as a loop: each level is
        /// expanded, then the last subarchive is followed until a node without subarchives is
        /// reached, and that node is selected.
        /// </summary>
        private static async Task<ExplorerBringResult2> BringIntoBackAsync([NotNull]ExplorerBringRequest2 request, [NotNull]ArchiveViewModel current)
        {
            while (true)
            {
                current.IsExpanded = true;
                await current.Children.TaskCompletion;

                var backArchived = current.Subarchives.LastOrDefault();
                if (backArchived == null)
                {
                    // The leaf is reported with its first item at index 0, or with -1 when it
                    // holds no items.
                    var first = current.Items.FirstOrDefault();
                    var firstIndex = first != null ? 0 : -1;
                    current.IsSelected = true;
                    return new ExplorerBringResult2(current, first, firstIndex);
                }
                current = backArchived;
            }
        }

        /// <summary>
        /// Mirrors the Back descent but follows the first subarchive at each level, reaching the
        /// first leaf under the starting archive.
        /// </summary>
        private static async Task<ExplorerBringResult2> BringIntoNextAsync([NotNull]ExplorerBringRequest2 request, [NotNull]ArchiveViewModel current)
        {
            while (true)
            {
                current.IsExpanded = true;
                await current.Children.TaskCompletion;

                var nextArchived = current.Subarchives.FirstOrDefault();
                if (nextArchived == null)
                {
                    var first = current.Items.FirstOrDefault();
                    var firstIndex = first != null ? 0 : -1;
                    current.IsSelected = true;
                    return new ExplorerBringResult2(current, first, firstIndex);
                }
                current = nextArchived;
            }
        }
    }

    public sealed class ExplorerBringRequest2
    {
        public ExplorerBringMode2 Mode { get; }
        [CanBeNull]public ArchiveViewModel Origination { get; }
        [CanBeNull]public string Target { get; }
        /// <summary>
        /// Defaults to true. Only Move reads it, while Back and Next always select the leaf they
        /// reach.
        /// </summary>
        public bool IsTargetSelect { get; }

        public ExplorerBringRequest2(ExplorerBringMode2 mode, ArchiveViewModel origination, string target, bool isTargetSelect = true)
        {
            Mode = mode;
            Origination = origination;
            Target = target;
            IsTargetSelect = isTargetSelect;
        }
    }

    public sealed class ExplorerBringResult2
    {
        [NotNull]public ArchiveViewModel Archive { get; }
        [CanBeNull]public ArchiveItemViewModel SelectItem { get; }
        /// <summary>
        /// Index into the archive's Items, which Move sorts when an item-list sort is set, or -1
        /// when SelectItem is null.
        /// </summary>
        public int SelectItemIndex { get; }

        public ExplorerBringResult2([NotNull]ArchiveViewModel archive, [CanBeNull]ArchiveItemViewModel selectItem, int selectItemIndex)
        {
            Archive = archive;
            SelectItem = selectItem;
            SelectItemIndex = selectItemIndex;
        }
    }
}

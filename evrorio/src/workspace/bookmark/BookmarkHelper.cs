/*
 * Static helpers for the bookmark tree. They derive path-like locations and default names, and
 * create folders and items under a parent folder through its Add method. They also search a
 * subtree asynchronously with a predicate built by MakeSearchFilter, and convert between
 * comma-separated tag text and tag lists. The creation methods return null rather than throwing
 * when the parent, the source or the resulting name is unusable, or when Add refuses the node.
 * Search collects matches in depth-first visit order and sorts them only when a comparer is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.workspace.bookmark.data;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark
{
	public static class BookmarkHelper
	{
		public static string MakeLocation([NotNull] BookmarkNodeViewModel origination)
		{
			if (origination == null)
				return string.Empty;

			// Recurses up through Parent until it reaches null, which contributes an empty string,
			// so every name is preceded by a backslash; a root "A" with child "B" gives "\A\B".
			return MakeLocation(origination.Parent) + "\\" + origination.Name;
		}

		public static string MakeDefaultFolderName([NotNull] BookmarkFolderViewModel parent)
		{
			if (parent == null)
				return null;

			var name = "新しいフォルダ";
			var prefix = name;
			var index = 0;

			// Re-scans the subfolders on each round until no folder has the candidate name; if the
			// base name and " (1)" are both taken, the loop ends at " (2)". Only folders are
			// checked, so an item with the same name does not count.
			while (parent.GetSubfolders().Any(x => x.Name == name))
			{
				name = prefix + $" ({++index})";
			}

			return name;
		}

		public static string MakeDefaultItemName(string source)
		{
			if (string.IsNullOrWhiteSpace(source))
				return null;
			
			var name = source;

			// Keeps only the text after the last backslash, so "C:\docs\a.txt" becomes "a.txt"; a
			// trailing backslash leaves an empty name, which NewItem rejects as blank.
			var index = name.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase);
			if (index != -1)
				name = name.Substring(index + 1);

			name = name.Trim();

			return name;
		}

		public static BookmarkFolderViewModel NewFolder([NotNull] BookmarkFolderViewModel parent, [CanBeNull] string name = null)
		{
			if (parent == null)
				return null;

			if (string.IsNullOrWhiteSpace(name))
				name = MakeDefaultFolderName(parent);
			else
				name = name.Trim();

			if (string.IsNullOrWhiteSpace(name))
				return null;

			// Built without a parent so that Add both sets Parent and inserts the folder into the
			// parent's node list.
			var newFolder = new BookmarkFolderViewModel(name);
			if (!parent.Add(newFolder))
				return null;

			return newFolder;
		}

		public static BookmarkItemViewModel NewItem([NotNull] BookmarkFolderViewModel parent, [NotNull] string source, [CanBeNull] string name = null, [CanBeNull] string tagText = null)
		{
			if (parent == null)
				return null;

			if (string.IsNullOrWhiteSpace(source))
				return null;

			if (string.IsNullOrWhiteSpace(name))
				name = MakeDefaultItemName(source);
			else
				name = name.Trim();

			if (string.IsNullOrWhiteSpace(name))
				return null;

			// An existing item in this folder with the same source and name is returned in place
			// of a duplicate, so callers cannot tell reuse from creation; tagText is not applied
			// to a reused item.
			BookmarkItemViewModel newItem = parent.GetItems().FirstOrDefault(x => (x.Source == source) && (x.Name == name));
			if (newItem != null)
				return newItem;

			// The parent is passed here as well as through Add below; Add rejects the node only if
			// it is already in the parent's list.
			newItem = new BookmarkItemViewModel(source, name, parent);

			if (!string.IsNullOrWhiteSpace(tagText))
				newItem.TagText = tagText;

			if (!parent.Add(newItem))
				return null;

			return newItem;
		}

		public static async Task<ObservableCollection<BookmarkNodeViewModel>> SearchAsync([NotNull] BookmarkNodeViewModel origination, [NotNull] Func<BookmarkNodeViewModel, bool> filter, [CanBeNull] IComparer<BookmarkNodeViewModel> comparer, CancellationToken token)
		{
			var result = new List<BookmarkNodeViewModel>();

			// All matches accumulate in one shared list through the recursive overload, so the
			// order is pre-order: a node before its children, and children in Nodes order.
			await SearchAsync(filter, origination, result, token);

			if (comparer != null)
				await Task.Run(() => result.Sort(comparer), token);

			return new ObservableCollection<BookmarkNodeViewModel>(result);
		}

		private static async Task SearchAsync(Func<BookmarkNodeViewModel, bool> filter, BookmarkNodeViewModel current, ICollection<BookmarkNodeViewModel> result, CancellationToken token)
		{
			// Cancellation is checked at every node, so a cancelled token throws
			// OperationCanceledException out of the public SearchAsync instead of yielding a
			// partial result.
			token.ThrowIfCancellationRequested();

			if (current == null)
				return;

			if (filter(current))
				result.Add(current);

			foreach (var node in current.Nodes)
			{
				await SearchAsync(filter, node, result, token);
			}
		}

		/// <summary>
		/// Matches a node whose name, or with tags enabled one of its tags, contains the text; with
		/// regex enabled the text is a pattern, and an invalid one throws ArgumentException. A
		/// blank text matches nothing.
		/// </summary>
		[NotNull]
		public static Func<BookmarkNodeViewModel, bool> MakeSearchFilter([CanBeNull] string text, bool isRegexEnabled, bool isTagEnabled, bool isCaseSensitive)
		{
			if (string.IsNullOrWhiteSpace(text))
				return node => false;

			Func<string, bool> match;
			// The Regex is built once, when the filter is made, so an invalid pattern throws here
			// rather than during the search.
			if (isRegexEnabled)
				match = new Regex(text, isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).IsMatch;
			else
				match = x => x.IndexOf(text, isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;

			return node => match(node.Name) || (isTagEnabled && node.Tags.Any(x => match(x.Name)));
		}

		[NotNull]
		public static IReadOnlyList<string> TagTextToTags(string tagText)
		{
			if (string.IsNullOrWhiteSpace(tagText))
				tagText = string.Empty;

			// Splits on commas, trims each entry and drops blank ones, so "a, ,b ," gives ["a",
			// "b"]; blank input becomes an empty string and therefore an empty list.
			return tagText.Split(',')
				.Select(x => x.Trim())
				.Where(x => !string.IsNullOrWhiteSpace(x))
				.ToList();
		}

		[NotNull]
		public static string TagsToTagText(IReadOnlyList<string> tags)
		{
			var result = string.Empty;

			if (tags != null)
			{
				// Puts ", " between entries with no trailing separator, so ["a", "b"] gives "a,
				// b".
				for (int i = 0; i < tags.Count; i++)
				{
					result += tags[i];
					if (i + 1 != tags.Count)
						result += ", ";
				}
			}

			return result;
		}

		[NotNull]
		public static string TagsToTagText(ReadOnlyObservableCollection<BookmarkTag> tags)
		{
			var result = string.Empty;

			if (tags != null)
			{
				for (int i = 0; i < tags.Count; i++)
				{
					result += tags[i].Name;
					if (i + 1 != tags.Count)
						result += ", ";
				}
			}

			return result;
		}

		[NotNull]
		public static string NormalizeTagText(string tagText)
		{
			// The round trip trims entries, drops blanks and rejoins them, so " a,,b " becomes "a,
			// b".
			return TagsToTagText(TagTextToTags(tagText));
		}
	}
}

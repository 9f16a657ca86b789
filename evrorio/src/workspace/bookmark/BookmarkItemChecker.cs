/*
 * Answers whether any bookmark item in the tree registered by Setup has a Source equal to an
 * archive's or archive item's location. Each check waits for the bookmark's deserialization task,
 * then walks each root node depth-first and stops at the first match. If Setup has not run, every
 * check returns false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.messages;

namespace evrorio.workspace.bookmark
{
	public static class BookmarkItemChecker
	{
		private static BookmarkViewModel _Bookmark;
		/// <summary>
		/// Readonly and never replaced, so after Cleanup every later check that gets past the
		/// null-bookmark test throws OperationCanceledException.
		/// </summary>
		private static readonly CancellationTokenSource _TokenSource = new CancellationTokenSource();

		public static void Setup(BookmarkViewModel bookmark)
		{
			_Bookmark = bookmark;
		}

		public static void Cleanup()
		{
			_TokenSource.Cancel();
		}

		public static corelib.asyncex.NotifyTaskCompletion<bool> Exists(ArchiveViewModel archive)
		{
			return new corelib.asyncex.NotifyTaskCompletion<bool>(() =>
			{
				// The null-conditional chain turns a null archive or model into a null location,
				// which ExistsAsync answers with false.
				return ExistsAsync(archive?.Model?.MakeLocation());
			});
		}

		public static corelib.asyncex.NotifyTaskCompletion<bool> Exists(ArchiveItemViewModel item)
		{
			return new corelib.asyncex.NotifyTaskCompletion<bool>(() =>
			{
				return ExistsAsync(item?.Model?.MakeLocation());
			});
		}

		private static async Task<bool> ExistsAsync(string location)
		{
			if (ReferenceEquals(_Bookmark, null))
				return false;

			_TokenSource.Token.ThrowIfCancellationRequested();

			if (string.IsNullOrWhiteSpace(location))
				return false;

			// Waiting here means a check made while the bookmark is still loading sees the loaded
			// items rather than a partial tree.
			await _Bookmark.Deserialization.TaskCompletion;

			Func<BookmarkNodeViewModel, bool> filter = current =>
			{
				var item = current as BookmarkItemViewModel;

				if (item == null)
					return false;

				// Plain string equality is ordinal and case-sensitive, so locations that differ
				// only in letter case do not match.
				return (item.Source == location);
			};

			foreach (var node in _Bookmark.Root)
			{
				if (await ExistsAsync(filter, node, _TokenSource.Token))
					return true;
			}

			return false;
		}

		private static async Task<bool> ExistsAsync(Func<BookmarkNodeViewModel, bool> filter, BookmarkNodeViewModel current, CancellationToken token)
		{
			token.ThrowIfCancellationRequested();

			if (current == null)
				return false;

			if (filter(current))
				return true;

			foreach (var node in current.Nodes)
			{
				if (await ExistsAsync(filter, node, token))
					return true;
			}

			return false;
		}
	}
}

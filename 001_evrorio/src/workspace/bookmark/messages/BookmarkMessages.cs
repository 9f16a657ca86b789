using evrorio.annotations;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.data;

namespace evrorio.workspace.bookmark.messages
{
	public static class BookmarkMessages
	{
		/// <summary>
		/// Sent when an item asks to be opened; the handler is expected to answer with an
		/// OpenItemSourceResult naming the same item instance.
		/// </summary>
		public sealed class OpenItemSourceRequest
		{
			[NotNull] public BookmarkItemViewModel Item { get; }
			public bool OpenInControllingDocument { get; }

			public OpenItemSourceRequest([NotNull] BookmarkItemViewModel item, bool openInControllingDocument)
			{
				Item = item;
				OpenInControllingDocument = openInControllingDocument;
			}
		}

		/// <summary>
		/// Item must be the same instance as in the request, since receivers match it by reference.
		/// </summary>
		public sealed class OpenItemSourceResult
		{
			[NotNull] public BookmarkItemViewModel Item { get; }
			public bool IsOpenSucceeded { get; }
			public bool IsControllingDocument { get; }
			public System.Exception Error { get; }

			public OpenItemSourceResult([NotNull] BookmarkItemViewModel item, bool isOpenSucceeded, bool isControllingDocument, System.Exception error)
			{
				Item = item;
				IsOpenSucceeded = isOpenSucceeded;
				IsControllingDocument = isControllingDocument;
				Error = error;
			}
		}
	}
}

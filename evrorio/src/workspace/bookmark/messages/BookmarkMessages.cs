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

		/// <summary>
		/// Asks the view for its column and sort settings; the view answers through Execute.
		/// </summary>
		public sealed class GetViewSettings
		{
			private readonly System.Action<BookmarkViewSettings> _callback;

			public GetViewSettings([NotNull] System.Action<BookmarkViewSettings> callback)
			{
				_callback = callback;
			}

			public void Execute([NotNull] BookmarkViewSettings viewSettings)
			{
				_callback(viewSettings);
			}
		}

		/// <summary>
		/// Sent after stored settings have been applied to the bookmark, so the view can restore
		/// its own part of them.
		/// </summary>
		public sealed class SettingsLoaded
		{
			[NotNull] public BookmarkSettings Settings { get; }

			public SettingsLoaded([NotNull] BookmarkSettings settings)
			{
				Settings = settings;
			}
		}
	}
}

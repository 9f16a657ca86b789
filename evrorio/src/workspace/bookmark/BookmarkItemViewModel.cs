/*
 * A bookmark entry that points at a source location and tracks its use count, timestamps,
 * thumbnail and whether the source was last found. Opening is a message round trip: the OpenSource
 * command sets IsSourceOpening and sends an OpenItemSourceRequest. The OpenItemSourceResult for
 * this item then updates the counters and the existence flag and clears IsSourceOpening.
 * CanExecute reads that flag, which blocks a second open in the meantime.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.CommandWpf;
using evrorio.annotations;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.data;
using evrorio.workspace.bookmark.messages;

namespace evrorio.workspace.bookmark
{
	public sealed class BookmarkItemViewModel : BookmarkNodeViewModel
	{
		private string _source;
		private long _useCount;
		/// <summary>
		/// Both times start at construction; the public setters let callers overwrite them.
		/// </summary>
		private DateTime _creationTime = DateTime.Now;
		private DateTime _lastUsedTime = DateTime.Now;
		private BitmapSource _thumbnail;
		/// <summary>
		/// Set to true in the constructor and changed afterwards only through MessageHandler, since
		/// the setter is private.
		/// </summary>
		private bool? _isSourceExists;
		private bool _isSourceOpening;

		public string Source
		{
			get { return _source; }
			set { Set(ref _source, value); }
		}

		public long UseCount
		{
			get { return _useCount; }
			set { Set(ref _useCount, value); }
		}

		public DateTime CreationTime
		{
			get { return _creationTime; }
			set { Set(ref _creationTime, value); }
		}

		public DateTime LastUsedTime
		{
			get { return _lastUsedTime; }
			set { Set(ref _lastUsedTime, value); }
		}

		public BitmapSource Thumbnail
		{
			get { return _thumbnail; }
			set { Set(ref _thumbnail, value); }
		}

		public bool? IsSourceExists
		{
			get { return _isSourceExists; }
			private set { Set(ref _isSourceExists, value); }
		}

		public bool IsSourceOpening
		{
			get { return _isSourceOpening; }
			private set { Set(ref _isSourceOpening, value); }
		}

		#region Constructors

		public BookmarkItemViewModel([NotNull] string source, [NotNull] string name, [NotNull] BookmarkFolderViewModel parent)
			: base(BookmarkNodeType.Item, name, parent)
		{
			Commands = new CommandCollection(this);

			Source = source;
			IsSourceExists = true;

			RegisterMessages();
		}

		#endregion // Constructors

		#region Methods

		private void UpdateUsing()
		{
			// Runs only on a successful open, adding one to the count and stamping the time.
			++UseCount;
			LastUsedTime = DateTime.Now;
		}

		private void RegisterMessages()
		{
			// Every item registers for every result message, so the handler below filters by
			// reference.
			MessengerInstance.Register<BookmarkMessages.OpenItemSourceResult>(this, MessageHandler);
		}

		private void MessageHandler([NotNull] BookmarkMessages.OpenItemSourceResult message)
		{
			if (!ReferenceEquals(message.Item, this))
				return;

			if (message.IsOpenSucceeded)
			{
				UpdateUsing();
				IsSourceExists = true;
			}
			else
			{
				// Only FileNotFoundException marks the source missing; any other error leaves
				// IsSourceExists as it was.
				var error = message.Error as FileNotFoundException;
				if (error != null)
					IsSourceExists = false;
			}

			// Cleared on every result for this item, success or failure, which lets OpenSource
			// execute again.
			IsSourceOpening = false;
		}
		
		public override void Cleanup()
		{
			// Child nodes are cleaned up before the base cleanup runs.
			foreach (var node in _nodes)
			{
				node.Cleanup();
			}

			base.Cleanup();
		}

		#endregion // Methods

		#region Command Collection

		public sealed class CommandCollection : BookmarkNodeViewModel.CommandCollection
		{
			public RelayCommand<bool> OpenSource { get; }

			public CommandCollection([NotNull] BookmarkItemViewModel parent)
				: base(parent)
			{
				OpenSource = new RelayCommand<bool>(parent.Command_OpenSource_Execute, parent.Command_OpenSource_CanExecute);
			}
		}

		public CommandCollection Commands { get; }

		#region Command : OpenSource

		private void Command_OpenSource_Execute(bool openInControllingDocument)
		{
			// Set before sending, so CanExecute already returns false while the request is
			// handled.
			IsSourceOpening = true;
			MessengerInstance.Send(new BookmarkMessages.OpenItemSourceRequest(this, openInControllingDocument));
		}

		private bool Command_OpenSource_CanExecute(bool openInControllingDocument)
		{
			return !IsSourceOpening && !string.IsNullOrWhiteSpace(Source);
		}

		#endregion // Command : OpenSource

		#endregion // Command Collection
	}
}

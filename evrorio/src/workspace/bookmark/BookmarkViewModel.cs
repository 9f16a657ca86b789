using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using evrorio.annotations;
using evrorio.corelib.asyncex;
using evrorio.workspace.abstracts;
using evrorio.workspace.bookmark.abstracts;
using evrorio.workspace.bookmark.data;
using evrorio.workspace.bookmark.messages;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.bookmark
{
	/// <summary>
	/// The bookmark tool pane. Root always holds exactly one root folder, the stored tree replaces
	/// it once Deserialization has run, and the tree is stored again at Cleanup.
	/// </summary>
	public sealed class BookmarkViewModel : ToolPaneViewModel
	{
		private readonly WorkspaceViewModel _workspace;
		private readonly ObservableCollection<BookmarkNodeViewModel> _root = new ObservableCollection<BookmarkNodeViewModel>();
		private BookmarkNodeViewModel _selectedNode;
		private bool _isSearchRegexEnabled;
		private bool _isSearchTagEnabled;
		private bool _isSearchCaseSensitive;
		private bool _isDetailExpanded;
		private string _searchText;
		private NotifyTaskCompletion<ObservableCollection<BookmarkNodeViewModel>> _searchResult;

		#region Constructors

		public BookmarkViewModel([NotNull] WorkspaceViewModel workspace) : base("Bookmark.Name")
		{
			_workspace = workspace;
			Root = new ReadOnlyObservableCollection<BookmarkNodeViewModel>(_root);
			// Named from the same text as the root BookmarkSerializer builds, so the pane and the
			// new-bookmark dialog have a folder to add to even when nothing is stored.
			_root.Add(new BookmarkFolderViewModel(Name)
			{
				CanRename = false,
				IsExpanded = true,
			});

			MessengerInstance.Register<BookmarkMessages.OpenItemSourceRequest>(this, MessageHandler);
			BookmarkItemChecker.Setup(this);

			Deserialization = new NotifyTaskCompletion<object>(async () =>
			{
				await BookmarkSerializer.DeserializeAsync(this, CancellationToken.None);
				return null;
			});
		}

		#endregion // Constructors

		#region Properties

		[NotNull]
		public ReadOnlyObservableCollection<BookmarkNodeViewModel> Root { get; }

		/// <summary>
		/// Loading of the stored tree; its TaskCompletion never throws, and a failed load leaves the
		/// empty root.
		/// </summary>
		[NotNull]
		public NotifyTaskCompletion<object> Deserialization { get; }

		/// <summary>
		/// The settings the store held at start, for a view created after they were loaded.
		/// </summary>
		[CanBeNull]
		public BookmarkSettings LoadedSettings { get; set; }

		[CanBeNull]
		public BookmarkNodeViewModel SelectedNode
		{
			get { return _selectedNode; }
			set { Set(ref _selectedNode, value); }
		}

		public bool IsSearchRegexEnabled
		{
			get { return _isSearchRegexEnabled; }
			set
			{
				if (Set(ref _isSearchRegexEnabled, value))
					Search();
			}
		}

		public bool IsSearchTagEnabled
		{
			get { return _isSearchTagEnabled; }
			set
			{
				if (Set(ref _isSearchTagEnabled, value))
					Search();
			}
		}

		public bool IsSearchCaseSensitive
		{
			get { return _isSearchCaseSensitive; }
			set
			{
				if (Set(ref _isSearchCaseSensitive, value))
					Search();
			}
		}

		public bool IsDetailExpanded
		{
			get { return _isDetailExpanded; }
			set { Set(ref _isDetailExpanded, value); }
		}

		public string SearchText
		{
			get { return _searchText; }
			set
			{
				if (Set(ref _searchText, value))
					Search();
			}
		}

		/// <summary>
		/// The nodes of the whole tree that match SearchText; an invalid pattern faults the search and
		/// leaves no result.
		/// </summary>
		[CanBeNull]
		public NotifyTaskCompletion<ObservableCollection<BookmarkNodeViewModel>> SearchResult
		{
			get { return _searchResult; }
			private set { Set(ref _searchResult, value); }
		}

		#endregion // Properties

		#region Methods

		public void SetRoot([NotNull] BookmarkFolderViewModel root)
		{
			_root.Clear();
			_root.Add(root);
		}

		private void Search()
		{
			SearchResult = new NotifyTaskCompletion<ObservableCollection<BookmarkNodeViewModel>>(async () =>
				await BookmarkHelper.SearchAsync(
					Root.First(),
					BookmarkHelper.MakeSearchFilter(SearchText, IsSearchRegexEnabled, IsSearchTagEnabled, IsSearchCaseSensitive),
					null,
					CancellationToken.None));
		}

		/// <summary>
		/// Every request is answered with a result for the same item, which ends its opening state.
		/// </summary>
		private async void MessageHandler([NotNull] BookmarkMessages.OpenItemSourceRequest message)
		{
			var error = await _workspace.OpenDocumentAsync(message.Item.Source, message.OpenInControllingDocument);
			MessengerInstance.Send(new BookmarkMessages.OpenItemSourceResult(message.Item, error == null, message.OpenInControllingDocument, error));
		}

		public override void Cleanup()
		{
			BookmarkSerializer.Serialize(this);
			BookmarkItemChecker.Cleanup();
			base.Cleanup();
		}

		#endregion // Methods
	}
}

using System.Collections.Generic;
using System.Linq;
using evrorio.annotations;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark
{
	public sealed class BookmarkFolderViewModel : BookmarkNodeViewModel
	{
		#region Constructors

		public BookmarkFolderViewModel([NotNull] string name, [CanBeNull] BookmarkFolderViewModel parent = null)
			: base(BookmarkNodeType.Folder, name, parent)
		{
		}

		#endregion // Constructors

		#region Properties

		public bool IsRoot => (Parent == null);

		#endregion // Properties

		#region Methods

		public IEnumerable<BookmarkFolderViewModel> GetSubfolders()
		{
			return _nodes.OfType<BookmarkFolderViewModel>();
		}

		public IEnumerable<BookmarkItemViewModel> GetItems()
		{
			return _nodes.OfType<BookmarkItemViewModel>();
		}

		/// <summary>
		/// Moving a node detaches it from its old parent first; if that fails the node stays where
		/// it was. Adding a node that is already a child, or adding a folder to itself or to one of
		/// its subfolders, returns false.
		/// </summary>
		public bool Add(BookmarkNodeViewModel node)
		{
			if (node == null)
				return false;

			for (var folder = this; folder != null; folder = folder.Parent)
				if (folder == node)
					return false;

			if (node.Parent != null)
			{
				if (node.Parent == this)
				{
					if (_nodes.Contains(node))
						return false;
				}
				else
				{
					if (!node.Parent.Remove(node))
						return false;
				}
			}

			// Parent is set before the node is added to the list, so a node in the list always
			// points back to this folder.
			node.Parent = this;
			_nodes.Add(node);
			RaisePropertyChanged(nameof(Nodes));

			return true;
		}

		/// <summary>
		/// Fails unless this folder is the node's parent. With cleanup set, the removed node is
		/// also cleaned up and should not be reused.
		/// </summary>
		public bool Remove([NotNull] BookmarkNodeViewModel node, bool cleanup = false)
		{
			if (node == null)
				return false;

			if (node.Parent != this)
				return false;

			if (!_nodes.Remove(node))
				return false;

			node.Parent = null;
			if (cleanup)
				node.Cleanup();

			RaisePropertyChanged(nameof(Nodes));

			return true;
		}

		#endregion // Methods
	}
}

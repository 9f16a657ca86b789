/*
 * Base view model for a node in the bookmark tree, either a folder or an item. The name keeps a
 * committed value and a separate edit buffer. While renaming, Name reads and writes the buffer and
 * validates it, and EndRenaming either commits the trimmed buffer or reverts it when errors exist.
 * Tags are parsed from TagText and written back to it in regenerated form. As a drop target, a
 * folder accepts a node when no child has the same name and a folder would not move under itself.
 * Drop moves the node and returns it to its old parent if the target refuses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using evrorio.annotations;
using evrorio.corelib;
using evrorio.corelib.dragdrop;
using evrorio.corelib.dragdrop.abstracts;
using evrorio.validation.abstracts;
using evrorio.workspace.bookmark.annotations;
using evrorio.workspace.bookmark.data;

namespace evrorio.workspace.bookmark.abstracts
{
	public abstract class BookmarkNodeViewModel : ValidationViewModelBase, IDragable, IDropable
	{
		/// <summary>
		/// Subclasses change this collection, and callers see it only through the read-only Nodes
		/// wrapper.
		/// </summary>
		protected readonly ObservableCollection<BookmarkNodeViewModel> _nodes = new ObservableCollection<BookmarkNodeViewModel>();

		private readonly ObservableCollection<BookmarkTag> _tags = new ObservableCollection<BookmarkTag>();
		private string _tagText = string.Empty;
		/// <summary>
		/// Both the committed name and the edit buffer start as the given name, and renaming is
		/// allowed by default.
		/// </summary>
		protected BookmarkNodeViewModel (BookmarkNodeType type, [NotNull] string name, [CanBeNull] BookmarkFolderViewModel parent)
		{
			Nodes = new ReadOnlyObservableCollection<BookmarkNodeViewModel>(_nodes);
			Tags = new ReadOnlyObservableCollection<BookmarkTag>(_tags);
			Type = type;
			_name = name;
			_rename = name;
			Parent = parent;

			Commands = new CommandCollection(this);
			CanRename = true;
		}
		public bool ContainsTree(BookmarkNodeViewModel node)
		{
			// The trailing separator keeps a sibling prefix from matching. With this at "A\B", a
			// node at "A\B\C" gives true, while "A\Bc" gives false. A node compared with itself
			// also gives true.
			return (BookmarkHelper.MakeLocation(node) + "\\").StartsWith(BookmarkHelper.MakeLocation(this) + "\\");
		}
		#region base class overrides
		public override string ToString ()
		{
			return $"[{Type}] {Name}";
		}
		#endregion

		#region Tags
		public ReadOnlyObservableCollection<BookmarkTag> Tags { get; }

		public string TagText
		{
			get { return _tagText; }
			set
			{
				// UpdateTags assigns the regenerated text back to this property. That nested
				// assignment only re-enters UpdateTags when the regenerated text differs from the
				// value just set.
				if (Set(ref _tagText, value))
				{
					UpdateTags();
				}
			}
		}
		private void UpdateTags ()
		{
			_tags.Clear();
			var tags = BookmarkHelper.TagTextToTags(TagText);

			foreach (var tag in tags)
			{
				_tags.Add(new BookmarkTag {Name = tag});
			}

			RaisePropertyChanged(() => Tags);

			UpdateTagText();
		}

		private void UpdateTagText ()
		{
			TagText = BookmarkHelper.TagsToTagText(Tags);
		}
		/// <summary>
		/// Returns false for blank input or an exact, case-sensitive duplicate. Otherwise it stores
		/// the trimmed name, so " work " is added as "work".
		/// </summary>
		public bool AddTag (string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return false;
			}

			name = name.Trim();

			if (string.IsNullOrWhiteSpace(name))
			{
				return false;
			}

			if (Tags.Any(x => x.Name == name))
			{
				return false;
			}

			_tags.Add(new BookmarkTag { Name = name });
			RaisePropertyChanged(() => Tags);

			UpdateTagText();

			return true;

		}
		#endregion

		#region dragdrop

		private static Type ClassType { get; } = typeof(BookmarkNodeViewModel);

		Type IDragable.DataType => ClassType;

		/// <summary>
		/// Only nodes with a parent can be dragged, so a root node cannot be moved.
		/// </summary>
		bool IDragable.IsReady => Parent != null;

		void IDragable.Remove (object data)
		{
		}

		Type IDropable.DataType => ClassType;

		/// <summary>
		/// Only folders accept drops.
		/// </summary>
		bool IDropable.IsReady => Type == BookmarkNodeType.Folder;

		bool IDropable.CanDrop (object data)
		{
			var newNode = data as BookmarkNodeViewModel;
			if (newNode == null)
			{
				return false;
			}
			var oldFolder = newNode.Parent;
			if (oldFolder == null)
			{
				return false;
			}
			var parentFolder = this as BookmarkFolderViewModel;
			if (parentFolder == null)
			{
				return false;
			}
			// A node dropped on its current folder finds itself among that folder's children under
			// the same name, so the drop is refused.
			if (parentFolder.Nodes.Any(x => x.Name == newNode.Name))
			{
				return false;
			}

			if (newNode is BookmarkFolderViewModel && (oldFolder != Parent || newNode == this)) // we are refering on the view model
			{
				// A target whose location begins with the dragged folder's location and a separator
				// lies inside that folder, so dropping there would create a loop.
				var oldPath = BookmarkHelper.MakeLocation(newNode) + "\\";
				if ((BookmarkHelper.MakeLocation(parentFolder) + "\\").StartsWith(oldPath))
				{
					return false;
				}
			}
			return true;
		}

		void IDropable.Drop (DropInfo info)
		{
			var targetNode = this;
			// Only move operations are handled; copy-only drags change nothing.
			if ((info.AllowedEffects & System.Windows.DragDropEffects.Move) == 0)
			{
				return;
			}

			// The cast assumes the data is a node with a parent, as checked in CanDrop.
			var data = (BookmarkNodeViewModel)info.Data;
			var parent = data.Parent;


			// The node is detached first, and if that fails nothing changes.
			if (!parent.Remove(data))
			{
				return;
			}

			var targetFolder= (BookmarkFolderViewModel)targetNode;

			// If the target refuses the node, it is put back into its original folder. A failure
			// of that re-add is not reported.
			if (!targetFolder.Add(data))
			{
				if (!parent.Add(data))
				{
					return;
				}
			}
		}
		#endregion

		#region commands

		public CommandCollection Commands { get; }

		public class CommandCollection
		{
			public RelayCommand ToggleNameEditMode { get; }
			public RelayCommand BeginRenaming { get; }
			public RelayCommand EndRenaming { get; }

			public CommandCollection ([NotNull] BookmarkNodeViewModel parent)
			{
				ToggleNameEditMode = new RelayCommand(parent.Command_ToggleNameEditMode_Execute, parent.Command_ToggleNameEditMode_CanExecute);
				BeginRenaming = new RelayCommand(parent.Command_BeginRenaming_Execute, parent.Command_BeginRenaming_CanExecute);
				EndRenaming = new RelayCommand(parent.Command_EndRenaming_Execute, parent.Command_EndRenaming_CanExecute);
			}
		}

		private void Command_ToggleNameEditMode_Execute ()
		{
			IsRenaming = !IsRenaming;
		}


		private bool Command_ToggleNameEditMode_CanExecute ()
		{
			return NoErrors && CanRename;
		}

		private void Command_BeginRenaming_Execute ()
		{
			IsRenaming = true;
		}

		private bool Command_BeginRenaming_CanExecute ()
		{
			return CanRename && !IsRenaming;
		}

		/// <summary>
		/// IsRenaming is cleared first so Name reads the committed value again. When errors exist,
		/// the buffer is reset and the committed name is validated again. Otherwise, for example, "
		/// Docs " is trimmed and committed as "Docs".
		/// </summary>
		private void Command_EndRenaming_Execute ()
		{
			IsRenaming = false;
			if (HasErrors)
			{
				_rename = _name;
				RaisePropertyChanged(() => Name);
				UpdateErrors(_name, nameof(Name));
			}
			else
			{
				_rename = _rename.Trim();
				if (_name != _rename)
				{
					Name = _rename;
				}
			}

		}

		private bool Command_EndRenaming_CanExecute ()
		{
			return CanRename && IsRenaming;
		}

		#endregion commands

		#region Node Information

		[MinLength(1, ErrorMessage = "Bookmark.Validation.Name.Length")]
		[BookmarkInvalidNameChars(new[]{'\\'}, ErrorMessage = "Bookmark.Validation.Name.InvalidChar")]
		[BookmarkUnique(ErrorMessage = "Bookmark.Validation.Name.AlreadyExists")]
		public string Name
		{
			// While renaming, bindings show the edit buffer instead of the committed name.
			get { return IsRenaming ? _rename : _name; }
			set
			{
				// During an edit only the buffer changes and is validated, and the committed name
				// stays as it was until EndRenaming.
				if (IsRenaming)
				{
					if (_rename != value)
					{
						_rename = value;
						RaisePropertyChanged(() => Name);
						UpdateErrors(_rename, nameof(Name));
					}
				}
				else if (CanRename)
				{
					// Outside an edit both fields are updated, so the next rename starts from the
					// current name. The assignment is ignored silently when CanRename is false.
					_rename = value;
					if (Set(ref _name, value))
					{
						UpdateErrors(_name, nameof(Name));
					}
				}
			}
		}
		private string _name;
		
		public BookmarkFolderViewModel Parent { get { return _parent; } set { Set(ref _parent, value); } }
		private BookmarkFolderViewModel _parent;

		public BookmarkNodeType Type { get; }
		public bool IsItem { get { return Type == BookmarkNodeType.Item; } }
		public bool IsFolder { get { return Type == BookmarkNodeType.Folder; } }
		public ReadOnlyObservableCollection<BookmarkNodeViewModel> Nodes { get; }

		#endregion
		#region sharedState

		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				// Items never expand, so assigning true to an item has no effect.
				if (Type == BookmarkNodeType.Item)
				{
					return;
				}
				Set(ref _isExpanded, value);
			}
		}
		private bool _isExpanded;

		public bool IsSelected
		{
			get { return _isSelected; }
			set { Set(ref _isSelected, value); }
		}
		private bool _isSelected;

		public bool CanRename
		{
			get { return _canRename; }
			set { Set(ref _canRename, value); }
		}
		private bool _canRename;
		public bool IsRenaming
		{
			get { return _isRenaming; }
			// Only the rename commands change this state.
			private set
			{
				Set(ref _isRenaming, value);
			}
		}
		private bool _isRenaming;
		#endregion sharedState
		/// <summary>
		/// Holds the in-progress edit of the name and matches the committed name whenever no edit
		/// is active.
		/// </summary>
		private string _rename;
	}
}

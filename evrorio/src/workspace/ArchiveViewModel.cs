/*
 * View-model tree of archives (drives, folders, files and a dummy placeholder) that loads each
 * node's children lazily and can unload them again. A file archive starts with a shared
 * placeholder child so the tree shows an expander; expanding it swaps in a real enumeration and
 * starts a one-minute timer. On a tick, the timer drops the children back to the placeholder, but
 * only if nothing in the node is selected or expanded and no messenger listener objects. Folders
 * and drives accept dropped editable file archives. Each drop moves the file on disk, re-parents
 * the node and announces the move by message. ArchiveChildren holds a node's two collections, and
 * DocumentId packs an item string behind a fresh GUID and can read the item back out.
 */
namespace evrorio.workspace
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Threading;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Threading;
	using Microsoft.VisualBasic.FileIO;
	using annotations;
	using baselib;
	using baselib.abstracts;
	using corelib.asyncex;
	using corelib.dragdrop;
	using corelib.dragdrop.abstracts;
	using corelib.service;
	using corelib.service.logging.abstracts;
	using configuration;
	using pluginlib;
	using workspace.archive;
	using workspace.bookmark;
	using workspace.explorer;

	public sealed class ArchiveViewModel : ViewModelBase, IDragable, IDropable
	{
		/// <summary>
		/// Shared placeholder node; because its Type is Dummy, its own Children resolves to the
		/// empty set instead of starting a load.
		/// </summary>
		private static readonly ArchiveViewModel _Dummy = new ArchiveViewModel(ArchiveType.Dummy);

		/// <summary>
		/// Shared empty set handed to Dummy nodes; Subarchives and Items also fall back to its
		/// collections while Children has no result.
		/// </summary>
		private static readonly ArchiveChildren _EmptyChildren = new ArchiveChildren
		{
			Subarchives = new ObservableCollection<ArchiveViewModel>(),  Items = new ObservableCollection<ArchiveItemViewModel>()
		};

		/// <summary>
		/// Placeholder set holding the single dummy node; IsExpanded and CleanupArchive recognise
		/// it by reference, so this exact instance must be reused, never copied.
		/// </summary>
		private static readonly ArchiveChildren _DummyChildren = new ArchiveChildren
		{
			Subarchives = new ObservableCollection<ArchiveViewModel> { _Dummy },  Items = new ObservableCollection<ArchiveItemViewModel>()
		};

		/// <summary>
		/// Returns an already completed task, so wrapping it needs no enumeration or I/O.
		/// </summary>
		private static Task<ArchiveChildren> DummyChildrenAsync()
		{
			return Task.FromResult(_DummyChildren);
		}

		private static Task<ArchiveChildren> EmptyChildrenAsync()
		{
			return Task.FromResult(_EmptyChildren);
		}

		/// <summary>
		/// Shared wrappers for known answers, so UpdateIsBookmarked(bool) allocates nothing per
		/// call.
		/// </summary>
		private static readonly NotifyTaskCompletion<bool> _TrueIsBookmarked = new NotifyTaskCompletion<bool>(Task.FromResult(true));

		private static readonly NotifyTaskCompletion<bool> _FalseIsBookmarked = new NotifyTaskCompletion<bool>(Task.FromResult(false));


		private ArchiveViewModel _parent;

		private string _name = string.Empty;

		private bool _isSelected;

		private bool _isExpanded;

		private NotifyTaskCompletion<bool> _isBookmarked;

		private NotifyTaskCompletion<ArchiveChildren> _children;

		private DispatcherTimer _observeTimer;

		public ArchiveType Type { get; }

		public string DisplayName => this.Name;

		public string Name
		{
			get { return this._name; }
			set { this.Set(ref this._name, value); }
		}

		public long Size => this.Model?.Size ?? -1;

		public ArchiveViewModel Parent
		{
			get { return this._parent; }
			set { this.Set(ref this._parent, value); }
		}

		public bool IsSelected
		{
			get { return this._isSelected; }
			set { this.Set(ref this._isSelected, value); }
		}

		public bool IsExpanded
		{
			get { return this._isExpanded; }
			set
			{
				var result = this.Set(ref this._isExpanded, value);
				// Loads only on a real change to true while the placeholder is still showing; an
				// already loaded or loading set is kept, and collapsing never unloads.
				if (result && this._isExpanded && this.Children.Result == _DummyChildren)
				{
					// The placeholder wrapper is replaced outright, so CleanupArchive will later
					// treat this set as owned and clear it.
					this._children = new NotifyTaskCompletion<ArchiveChildren>(this.UpdateChildrenAsync);
					// Sent once the load has completed, so that the item list's sort sees the items;
					// the load completes on the UI thread, where the notice then goes out at once.
					this._children.TaskCompletion.ContinueWith(_ => DispatcherHelper.CheckBeginInvokeOnUI(this.NotifyChildrenUpdated), TaskContinuationOptions.ExecuteSynchronously);
				}
			}
		}

		public bool IsNewComer
		{
			get
			{
				// Example: Today is midnight, so a file modified yesterday at 18:00 gives 0.25
				// days and counts as new, and one modified today gives a negative span and also
				// counts.
				const double granularity = 1.0d; // 1 single day
				var now = DateTime.Today;
				return this.Model == null ? false : (now - this.Model.LastModifiedTime).TotalDays < granularity;
			}
		}

		public NotifyTaskCompletion<bool> IsBookmarked
		{
			get
			{
				if (this._isBookmarked == null)
				{
					// The bookmark lookup starts lazily on the first read, not in the constructor.
					this.UpdateIsBookmarked();
				}

				return this._isBookmarked;
			}
		}

		public void UpdateIsBookmarked()
		{
			this.UpdateIsBookmarkedInternal();
		}

		public void UpdateIsBookmarked(bool value)
		{
			this.UpdateIsBookmarkedInternal(value);
		}

		private void UpdateIsBookmarkedInternal(bool? value = null)
		{
			// Null re-queries BookmarkItemChecker; a given value picks a shared completed wrapper.
			// The change notice is raised either way, even if the answer is unchanged.
			if (value == null)
			{
				this._isBookmarked = BookmarkItemChecker.Exists(this);
			}
			else
			{
				this._isBookmarked = value.Value ? _TrueIsBookmarked : _FalseIsBookmarked;
			}

			this.RaisePropertyChanged(nameof(this.IsBookmarked));
		}

		public DateTime CreationTime => this.Model?.CreationTime ?? DateTime.MinValue;

		public DateTime LastModifiedTime => this.Model?.LastModifiedTime ?? DateTime.MinValue;

		/// <summary>
		/// Children == null 表示未执行过初始化
		/// </summary>
		public bool IsNullChildren => this._children == null;

		public NotifyTaskCompletion<ArchiveChildren> Children
		{
			get
			{
				// File archives get the placeholder so nothing is enumerated until expanded;
				// folders and drives start enumerating on first access.
				if (this._children == null && this.Type != ArchiveType.Dummy)
				{
					this._children = this.Type == ArchiveType.File ? new NotifyTaskCompletion<ArchiveChildren>(DummyChildrenAsync) : new NotifyTaskCompletion<ArchiveChildren>(this.UpdateChildrenAsync);
				}

				// Only Dummy nodes reach here with no set; they cache the empty set once.
				return this._children ?? (this._children = new NotifyTaskCompletion<ArchiveChildren>(EmptyChildrenAsync));
			}
		}

		public ObservableCollection<ArchiveViewModel> Subarchives => this.Children.Result?.Subarchives ?? _EmptyChildren.Subarchives;

		public ObservableCollection<ArchiveItemViewModel> Items => this.Children.Result?.Items ?? _EmptyChildren.Items;

		public Archive Model { get; }

		public SortDescription? LastSortDescription { get; set; }

		public SortDescription? LastSubarchivesSortDescription { get; private set; }

		/// <summary>
		/// Reported as the data type for both dragging and dropping.
		/// </summary>
		private readonly Type _type = typeof(ArchiveViewModel);

		public ArchiveViewModel(ArchiveType type, [CanBeNull] Archive model = null)
		{
			this.Type = type;
			this.Model = model;

			if (this.Model != null)
			{
				this.Name = this.Model.Name;
			}

			if (type == ArchiveType.Dummy)
			{
				this.Name = "（；゜〇゜)";
			}
		}

		/// <summary>
		/// Writes through to the model before updating Name; DisplayName mirrors Name but has no
		/// notice of its own, so it is raised here.
		/// </summary>
		public void SetName([NotNull] string name)
		{
			if (this.Model == null)
			{
				return;
			}

			if (!name.Equals(this.Name))
			{
				this.Model.Name = name;
				this.Name = name;
				this.RaisePropertyChanged(nameof(this.DisplayName));
			}
		}

		/// <summary>
		/// Returns true only when a model exists and the size differs; without a model Size reads
		/// -1.
		/// </summary>
		public bool SetSize(long size)
		{
			if (this.Model == null)
			{
				return false;
			}

			if (!size.Equals(this.Size))
			{
				this.Model.Size = size;
				this.RaisePropertyChanged(nameof(this.Size));
				return true;
			}

			return false;
		}

		/// <summary>
		/// IsNewComer is derived from LastModifiedTime, so its notice goes out with it.
		/// </summary>
		public void SetTime(DateTime creation, DateTime lastModified)
		{
			if (this.Model == null)
			{
				return;
			}

			if (!creation.Equals(this.CreationTime))
			{
				this.Model.CreationTime = creation;
				this.RaisePropertyChanged(nameof(this.CreationTime));
			}

			if (!lastModified.Equals(this.LastModifiedTime))
			{
				this.Model.LastModifiedTime = lastModified;
				this.RaisePropertyChanged(nameof(this.LastModifiedTime));
				this.RaisePropertyChanged(nameof(this.IsNewComer));
			}
		}

		/// <summary>
		/// 添加子存档
		/// </summary>
		/// <param name="subarchive">目标存档</param>
		/// <returns>失败返回 false</returns>
		public bool AddSubarchive([NotNull] ArchiveViewModel subarchive)
		{
			// The caller must set the child's Parent to this first; the Contains check stops
			// duplicates.
			if (!ReferenceEquals(this, subarchive.Parent))
			{
				return false;
			}

			if (this.Subarchives.Contains(subarchive))
			{
				return false;
			}

			// Bound collections are changed on the UI thread; the call runs at once when already
			// there, otherwise it is queued and true is returned before the add happens.
			DispatcherHelper.CheckBeginInvokeOnUI(
				() =>
				{
					this.Subarchives.Add(subarchive);
					this.RaisePropertyChanged(nameof(this.Children));
					this.RaisePropertyChanged(nameof(this.Subarchives));
				});

			return true;
		}

		public bool RemoveSubarchive([NotNull] ArchiveViewModel subarchive)
		{
			if (!ReferenceEquals(this, subarchive.Parent))
			{
				return false;
			}

			if (!this.Subarchives.Contains(subarchive))
			{
				return false;
			}

			DispatcherHelper.CheckBeginInvokeOnUI(
				() =>
				{
					this.Subarchives.Remove(subarchive);
					this.RaisePropertyChanged(nameof(this.Children));
					this.RaisePropertyChanged(nameof(this.Subarchives));
				});

			return true;
		}

		/// <summary>
		/// Tears down a node and, depth-first, everything loaded under it: detaches from the
		/// parent, stops the timer, clears the model tag and cleans items.
		/// </summary>
		private void CleanupArchive(ArchiveViewModel current)
		{
			if (current.Parent != null)
			{
				current.Parent.RemoveSubarchive(current);
				current.Parent = null;
			}

			if (current._observeTimer != null)
			{
				current._observeTimer.Stop();
				current._observeTimer.Tick -= current.ObserveTimerOnTick;
				current._observeTimer = null;
			}

			if (current.Model != null)
			{
				current.Model.Tag = null;
			}

			// The shared dummy set is left alone, since every unloaded file archive shows it.
			if (current._children != null && current._children.Result != _DummyChildren)
			{
				if (current._children.Result != null)
				{
					// ToList copies first because each recursive call removes the child from this
					// very collection through RemoveSubarchive.
					foreach (var subarchive in current._children.Result.Subarchives.ToList())
					{
						this.CleanupArchive(subarchive);
					}

					foreach (var item in current._children.Result.Items.ToList())
					{
						item.Cleanup();
					}
				}

				current._children.Result?.Subarchives.Clear();
				current._children.Result?.Items.Clear();
			}
		}

		/// <summary>
		/// 添加子存档文件
		/// </summary>
		/// <param name="item">目标存档文件</param>
		/// <returns>失败返回 false</returns>
		public bool AddItem([NotNull] ArchiveItemViewModel item)
		{
			if (!ReferenceEquals(this, item.Parent))
			{
				return false;
			}

			if (this.Items.Contains(item))
			{
				return false;
			}

			DispatcherHelper.CheckBeginInvokeOnUI(
				() =>
				{
					this.Items.Add(item);
					this.RaisePropertyChanged(nameof(this.Children));
					this.RaisePropertyChanged(nameof(this.Items));
				});

			return true;
		}

		public bool RemoveItem([NotNull] ArchiveItemViewModel item)
		{
			if (!ReferenceEquals(this, item.Parent))
			{
				return false;
			}

			if (!this.Items.Contains(item))
			{
				return false;
			}

			DispatcherHelper.CheckBeginInvokeOnUI(
				() =>
				{
					this.Items.Remove(item);
					this.RaisePropertyChanged(nameof(this.Children));
					this.RaisePropertyChanged(nameof(this.Items));
				});

			return true;
		}

		/// <summary>
		/// A repeat of the last description is skipped unless forced; an unknown property returns
		/// false without recording anything.
		/// </summary>
		public bool SortSubarchives(SortDescription description, bool force = false)
		{
			if (!force)
			{
				if (this.LastSubarchivesSortDescription != null)
				{
					if (this.LastSubarchivesSortDescription.Value == description)
					{
						return false;
					}
				}
			}

			IOrderedEnumerable<ArchiveViewModel> sort = null;

			switch (description.PropertyName)
			{
			case nameof(this.DisplayName):
			{
				var comparer = new FileManager.NaturalStringComparer();
				// Ordering by Type first keeps nodes grouped by kind, and descending order also
				// reverses that grouping.
				sort = description.Direction == ListSortDirection.Ascending
					? this.Subarchives.OrderBy(x => x.Type).ThenBy(x => x.DisplayName, comparer)
					: this.Subarchives.OrderByDescending(x => x.Type).ThenByDescending(x => x.DisplayName, comparer);
				break;
			}
			case nameof(this.LastModifiedTime):
			{
				sort = description.Direction == ListSortDirection.Ascending
					? this.Subarchives.OrderBy(x => x.Type).ThenBy(x => x.LastModifiedTime)
					: this.Subarchives.OrderByDescending(x => x.Type).ThenByDescending(x => x.LastModifiedTime);
				break;
			}
			case nameof(this.CreationTime):
			{
				sort = description.Direction == ListSortDirection.Ascending
					? this.Subarchives.OrderBy(x => x.Type).ThenBy(x => x.CreationTime)
					: this.Subarchives.OrderByDescending(x => x.Type).ThenByDescending(x => x.CreationTime);
				break;
			}
			}

			if (sort == null)
			{
				return false;
			}

			this.LastSubarchivesSortDescription = description;
			// A new collection is assigned rather than reordered in place, so ArchiveChildren's
			// setter raises the change for bindings.
			this.Children.Result.Subarchives = new ObservableCollection<ArchiveViewModel>(sort);
			return true;
		}

		/// <summary>
		/// Same scheme as SortSubarchives, keyed by ArchiveItemViewModel property names and with no
		/// grouping by type.
		/// </summary>
		public bool SortItems(SortDescription description, bool force = false)
		{
			if (!force)
			{
				if (this.LastSortDescription != null)
				{
					if (this.LastSortDescription.Value == description)
					{
						return false;
					}
				}
			}

			IOrderedEnumerable<ArchiveItemViewModel> sort = null;

			switch (description.PropertyName)
			{
			case nameof(ArchiveItemViewModel.Name):
			{
				var comparer = new FileManager.NaturalStringComparer();
				sort = description.Direction == ListSortDirection.Ascending
					? this.Items.OrderBy(x => x.Name, comparer)
					: this.Items.OrderByDescending(x => x.Name, comparer);
				break;
			}
			case nameof(ArchiveItemViewModel.Size):
			{
				sort = description.Direction == ListSortDirection.Ascending
					? this.Items.OrderBy(x => x.Size)
					: this.Items.OrderByDescending(x => x.Size);
				break;
			}
			case nameof(ArchiveItemViewModel.LastModifiedTime):
			{
				sort = description.Direction == ListSortDirection.Ascending
					? this.Items.OrderBy(x => x.LastModifiedTime)
					: this.Items.OrderByDescending(x => x.LastModifiedTime);
				break;
			}
			case nameof(ArchiveItemViewModel.CreationTime):
			{
				sort = description.Direction == ListSortDirection.Ascending
					? this.Items.OrderBy(x => x.CreationTime)
					: this.Items.OrderByDescending(x => x.CreationTime);
				break;
			}
			}

			if (sort == null)
			{
				return false;
			}

			this.LastSortDescription = description;
			this.Children.Result.Items = new ObservableCollection<ArchiveItemViewModel>(sort);
			return true;
		}

		public void NotifyChildrenUpdated()
		{
			// Only file archives announce loaded children.
			if (this.Type == ArchiveType.File)
			{
				this.MessengerInstance.Send(new ArchiveMessages.FileArchiveChildrenUpdated(this));
			}
		}

		private async Task<ArchiveChildren> UpdateChildrenAsync()
		{
			if (this.Type == ArchiveType.File)
			{
				// The timer is created once per node and reused; every load restarts it.
				if (this._observeTimer == null)
				{
					// Background priority lets ticks yield to input and rendering.
					this._observeTimer = new DispatcherTimer(DispatcherPriority.Background);
					this._observeTimer.Interval = TimeSpan.FromMinutes(1);
					this._observeTimer.Tick += this.ObserveTimerOnTick;
				}

				this._observeTimer.Start();
			}

			// Subarchives and items are enumerated one after the other, with no cancellation, and
			// progress reports are discarded.
			var children = new ArchiveChildren
			{
				Subarchives = await ArchiveHelper.EnumerateSubarchivesAsync(this, CancellationToken.None, new Progress<GetSubarchivesProgressInfo>(info => {})),
				Items = await ArchiveHelper.EnumerateItemsAsync(this, CancellationToken.None, new Progress<GetItemsProgressInfo>(info => { }))
			};

			this.RaisePropertyChanged(nameof(this.Children));
			this.RaisePropertyChanged(nameof(this.Subarchives));
			this.RaisePropertyChanged(nameof(this.Items));
			return children;
		}

		private void ObserveTimerOnTick(object sender, EventArgs e)
		{
			// Closing needs this node unselected and every child subarchive collapsed and
			// unselected.
			var canClose = !this.IsSelected && this.Subarchives.All(x => !x.IsExpanded && !x.IsSelected);
			if (canClose)
			{
				// Messenger Send runs listeners synchronously; each answer is ANDed in, so any
				// single false keeps the children loaded.
				this.MessengerInstance.Send(new ArchiveMessages.CanClose(this, answer => canClose &= answer));
			}

			if (!canClose)
			{
				return;
			}

			this.IsSelected = false;
			// Setting false never triggers a load, since only a change to true does.
			this.IsExpanded = false;

			this._children?.Result?.Items.Clear();
			this._children?.Result?.Subarchives.Clear();
			// Back to the placeholder so the next expand enumerates again; the timer stays stopped
			// until that load restarts it.
			this._children = new NotifyTaskCompletion<ArchiveChildren>(DummyChildrenAsync);

			this._observeTimer.Stop();
			this.Model.Tag = null;
			this.RaisePropertyChanged(nameof(this.Children));
			this.RaisePropertyChanged(nameof(this.Subarchives));
			this.RaisePropertyChanged(nameof(this.Items));
		}

		public override string ToString()
		{
			return $"{this.Type} {this.Name}";
		}

		#region (interface) IDragable

		Type IDragable.DataType => this._type;

		/// <summary>
		/// Only editable file archives can be dragged.
		/// </summary>
		bool IDragable.IsReady => this.Type == ArchiveType.File && this.Model.CanEdit;

		void IDragable.Remove(object data)
		{

		}

		#endregion

		#region (interface) IDropable

		Type IDropable.DataType => this._type;

		/// <summary>
		/// Only folders and drives accept drops.
		/// </summary>
		bool IDropable.IsReady => this.Type == ArchiveType.Folder || this.Type == ArchiveType.Drive;

		bool IDropable.CanDrop(object data)
		{
			var source = data as ArchiveViewModel;
			if (source == null)
			{
				return false;
			}

			return source.Type == ArchiveType.File && source.Model.CanEdit;
		}

		void IDropable.Drop(DropInfo info)
		{
			if (!(info.Data is ArchiveViewModel))
			{
				return;
			}

			// Only move drops are handled; copy-only drops are ignored.
			if ((info.AllowedEffects & DragDropEffects.Move) == 0)
			{
				return;
			}

			var source = (ArchiveViewModel)info.Data;

			try
			{
				var logger = ServiceManager.GetInstance<ILoggerService>();
				var service = ServiceManager.GetInstance<FileService>();
				// Both paths are built before the tree changes, from the source's current parent
				// and this target.
				var srcPath = source.Model.MakeLocation();
				var dstPath = Path.Combine(this.Model.MakeLocation(), source.Name);

				if (logger != null)
				{
					logger.LogInformation($"Archive Move {srcPath} to {dstPath}.");
				}

				if (service != null)
				{
					// With ThrowException a user cancel raises OperationCanceledException, caught
					// below, so the tree is left untouched.
					service.MoveFile(srcPath, dstPath, UIOption.AllDialogs, UICancelOption.ThrowException);
				}

				this.MessengerInstance.Send(new ArchiveMessages.ArchiveMoving(source));

				var oldParent = source.Parent;

				// Recorded before removal, so afterwards this index points at the sibling that
				// followed the source.
				int index = oldParent?.Subarchives.IndexOf(source) ?? -1;

				var newParent = this;

				// The collections are edited directly, not via RemoveSubarchive or AddSubarchive,
				// so no parent check or UI-thread queuing applies.
				oldParent?.Subarchives.Remove(source);

				source.Parent = this;
				source.Model.Parent = this.Model;

				this.Subarchives.Add(source);

				int nextIndex = -1;
				if (oldParent != null)
				{
					// Example: old siblings A, B, C with B moved gives index 1 in A, C, so
					// nextIndex is 1 (C); moving C gives index 2, which equals the count, so
					// nextIndex is -1.
					index = Math.Min(index, oldParent.Subarchives.Count);

					if (index == oldParent.Subarchives.Count)
					{
						nextIndex = -1;
					}
					else
					{
						nextIndex = index;
					}
				}

				this.MessengerInstance.Send(new ArchiveMessages.ArchiveMoved(source, oldParent, nextIndex, newParent, srcPath, dstPath));
			}
			catch (OperationCanceledException)
			{
				// 用户取消操作
			}
			catch (Exception ex)
			{
				// Failures show an error dialog; any tree changes made before the exception are
				// kept.
				AppConfig.Current.ShowErrorDialog("DialogMessage.ArchiveMoveFailed", ex.Message);
			}
		}

		#endregion

		public override void Cleanup()
		{
			// Recursive teardown runs before the base cleanup.
			this.CleanupArchive(this);
			base.Cleanup();
		}
	}

	/// <summary>
	/// Holds a node's subarchives and items; the setters raise change notices, so the sorts can
	/// swap whole collections.
	/// </summary>
	public sealed class ArchiveChildren : ObservableObject
	{
		private ObservableCollection<ArchiveViewModel> _subarchives;

		private ObservableCollection<ArchiveItemViewModel> _items;

		public ObservableCollection<ArchiveViewModel> Subarchives
		{
			get { return this._subarchives; }
			set { this.Set(ref this._subarchives, value); }
		}

		public ObservableCollection<ArchiveItemViewModel> Items
		{
			get { return this._items; }
			set { this.Set(ref this._items, value); }
		}
	}

	/// <summary>
	/// Identifier built from an item string plus a fresh GUID, so two ids for the same item differ;
	/// equality compares the full Value string.
	/// </summary>
	public struct DocumentId : IEquatable<DocumentId>
	{
		public static bool TryParseItem(DocumentId id, out string item)
		{
			return TryParseItem(id.Value, out item);
		}

		public static bool TryParseItem([NotNull] string value, out string item)
		{
			item = null;

			// The first .* is greedy, so the item is the text after the last ">-<"; for example
			// "<g>-<a.sav>" yields "a.sav".
			var regex = new Regex(@"\<.*\>-\<(?<item>.*)\>");
			var match = regex.Match(value);
			if (match.Success)
			{
				// Substitutes the named group's captured text.
				item = match.Result("${item}");
			}

			return match.Success;
		}

		[NotNull]
		public string Value { get; }

		public DocumentId([NotNull] string item)
		{
			// A new GUID is drawn on every construction, so the same item never produces equal
			// ids.
			this.Value = $"<{Guid.NewGuid()}>-<{item}>";
		}

		public override bool Equals(object obj)
		{
			return obj is DocumentId && this.Equals((DocumentId)obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return this.Value;
		}

		public bool Equals(DocumentId other)
		{
			return this.Value == other.Value;
		}

		public static bool operator ==(DocumentId x, DocumentId y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(DocumentId x, DocumentId y)
		{
			return !x.Equals(y);
		}
	}
}

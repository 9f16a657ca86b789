/*
 * Backs the explorer's item list for the current archive: it tracks the selected item, opens items
 * as documents, and sorts the archive's items by name, size or time. Sorting goes through
 * CommandPack.ExecuteSort, which cancels any running sort and starts SortItemsAsync with a
 * (description, force) parameter pack. SortItemsAsync hands the ordering to SortInternal, writes
 * the result back into the archive, and announces it through two events and a messenger message.
 * The last sort description is saved through the data store service in Cleanup and restored in the
 * constructor, under the key Settings.Signature.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using evrorio.annotations;
using evrorio.corelib.asyncex.command;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;
using evrorio.workspace.abstracts;
using evrorio.workspace.dock.abstracts;
using ProtoBuf;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace evrorio.workspace.explorer
{
	public sealed class ItemListViewModel : ToolPaneViewModel
	{
		private readonly WorkspaceViewModel _workspace;
		private ArchiveViewModel             _archive;
		private ArchiveItemViewModel         _selectedItem;

		public ArchiveViewModel Archive
		{
			get => this._archive;
			set => this.Set(ref this._archive, value);
		}

		public ArchiveItemViewModel SelectedItem
		{
			get => this._selectedItem;
			set
			{
				// Set returns true only when the value changed; then every other item in the
				// archive is cleared, so at most one stays selected. A null Archive skips this.
				if(this.Set(ref this._selectedItem, value))
				{
					this.Archive?.Items
						.Where(x => x != this.SelectedItem)
						.ToList()
						.ForEach(x => x.IsSelected = false);
				}
			}
		}

		public CommandPack Commands { get; }

		public ItemListViewModel([NotNull] WorkspaceViewModel workspace) : base("ItemList.Name")
		{
			this._workspace = workspace;
			this.Commands   = new CommandPack(this);

			// Restores the sort saved by Cleanup, if the data store service exists and holds
			// settings; otherwise SortDescription stays null until a sort command supplies one.
			var settings = ServiceManager.GetInstance<IDataStoreService>()?.Load<Settings>(Settings.Signature);
			if(settings != null)
				this.SortDescription = new SortDescription(settings.SortProperty, settings.SortDirection);
		}

		private void OpenItemCommand(object parameter)
		{
			var parameterPack = parameter as CommandParameterPack;
			if(parameterPack == null) return;

			// The pack's values are taken in the order archive, item, int, bool.
			this._workspace.OpenDocumentFromItem(parameterPack.Take<ArchiveViewModel>(), parameterPack.Take <ArchiveItemViewModel>(), parameterPack.Take<int>(), parameterPack.Take<bool>());
		}

		public void AddToBookmark(ArchiveItemViewModel item) 
			=> this._workspace.OpenBookmarkNewDialog(item);

		#region Command: Sort

		public SortDescription? SortDescription { get; private set; }

		public sealed class SortEventArgs : EventArgs
		{
			public SortEventArgs
			(
				[NotNull] ArchiveViewModel archive,
				SortDescription            sortDescription
			)
			{
				this.Archive         = archive;
				this.SortDescription = sortDescription;
			}

			public ArchiveViewModel Archive { get; }
			public SortDescription  SortDescription { get; }
		}

		public event EventHandler<SortEventArgs> BeforeSort;
		public event EventHandler<SortEventArgs> Sorted;

		private async Task SortItemsAsync(object parameter, CancellationToken token)
		{
			var parameterPack = parameter as CommandParameterPack;
			if(parameterPack == null) return;

			// A null description in the pack falls back to the last one used; with neither,
			// nothing is sorted.
			var description  = parameterPack.Take<SortDescription?>() ?? this.SortDescription;
			if(description == null) return;

			var force = parameterPack.Take<bool>();

			// The archive is captured once, so a change of Archive during the awaits below does
			// not redirect the result; the sort is written to the archive it was read from.
			var archive = this.Archive;
			if (archive == null)
				return;

			// Example: stored Name/Ascending, archive last sorted Name/Ascending, force false:
			// returns here with no work. Passing force true re-sorts anyway.
			if (force == false && archive.LastSortDescription != null && archive.LastSortDescription.Value == description.Value)
				return;

			// Recorded before waiting, so even a sort that stops at an empty archive is what
			// Cleanup saves.
			this.SortDescription = description;
			await archive.Children.TaskCompletion;

			if (archive.Items.Count == 0) 
				return;

			var sorted = await Task.Run<IOrderedEnumerable<ArchiveItemViewModel>>(() => this.SortInternal(archive, description.Value), token);
			if(sorted != null)
			{
				// BeforeSort fires before Items is replaced and Sorted after it, so handlers can
				// save and then restore view state around the swap.
				this.BeforeSort?.Invoke(this, new SortEventArgs(archive, description.Value));

				archive.LastSortDescription = description;
				archive.Children.Result.Items = new System.Collections.ObjectModel.ObservableCollection<ArchiveItemViewModel>(sorted);

				// Property change is raised only if the sorted archive is still the one shown.
				if(this.Archive == archive)
				{
					this.RaisePropertyChanged(nameof(this.Archive));
					this.RaisePropertyChanged("Items");
				}

				this.Sorted?.Invoke(this, new SortEventArgs(archive, description.Value));
				this.MessengerInstance.Send(new Messages.SortedMessage(archive, description.Value), ItemListView.Token);
			}
		}

		/// <summary>
		/// Items are read from the archive captured by the caller, which is also the one they are
		/// assigned back to. Any property name other than the four handled throws
		/// ArgumentException.
		/// </summary>
		private IOrderedEnumerable<ArchiveItemViewModel> SortInternal(ArchiveViewModel archive, SortDescription description)
		{
			switch (description.PropertyName)
			{
				case nameof(ArchiveItemViewModel.Name):
					{
						var comparer = new FileManager.NaturalStringComparer();
						return (description.Direction == ListSortDirection.Ascending) ?
							archive.Items.OrderBy(x => x.Name, comparer) :
							archive.Items.OrderByDescending(x => x.Name, comparer);
					}
				case nameof(ArchiveItemViewModel.Size):
					return (description.Direction == ListSortDirection.Ascending) ?
						archive.Items.OrderBy(x => x.Size) :
						archive.Items.OrderByDescending(x => x.Size);

				case nameof(ArchiveItemViewModel.LastModifiedTime):
					return (description.Direction == ListSortDirection.Ascending) ?
						   archive.Items.OrderBy(x => x.LastModifiedTime) :
						   archive.Items.OrderByDescending(x => x.LastModifiedTime);

				case nameof(ArchiveItemViewModel.CreationTime):
					return (description.Direction == ListSortDirection.Ascending) ?
						archive.Items.OrderBy(x => x.CreationTime) :
						archive.Items.OrderByDescending(x => x.CreationTime);
			}

			throw new ArgumentException("PropertyName");
		}
		#endregion

		public override void Cleanup()
		{
			if(this.SortDescription.HasValue)
			{
				ServiceManager.GetInstance<IDataStoreService>()?.Store(new Settings()
				{
					SortDirection = this.SortDescription.Value.Direction,
					SortProperty  = this.SortDescription.Value.PropertyName
				});
			}

			base.Cleanup();
		}

		public sealed class CommandPack
		{
			public AsyncCommand<object> Sort { get; }
			public ICommand OpenItem { get; }

			public CommandPack([NotNull] ItemListViewModel parent)
			{
				// Both commands call the parent's private methods, which is why the pack is nested
				// and built in the parent's constructor.
				this.Sort       = AsyncCommand.Create(parent.SortItemsAsync);
				this.OpenItem = new RelayCommand<object>(parent.OpenItemCommand);
			}

			public void ExecuteSort(bool force = false)
			{
				this.ExecuteSort(default(SortDescription?), force);
			}

			public void ExecuteSort(SortDescription? description, bool force = false)
			{
				// Cancels any sort still running before the new one starts.
				this.Sort.SafeCancel();
				// The pack's order, description then force, matches the order SortItemsAsync takes
				// them in.
				this.Sort.Execute(new CommandParameterPack(description, force));
			}
		}

		[DataStore("config", "controls_settings")]
		private sealed class Settings : IBlob
		{
			/// <summary>
			/// The full type name serves both as the blob Id and as the key used by Load in the
			/// constructor.
			/// </summary>
			public static readonly string Signature = typeof(Settings).FullName;

			public Settings()
			{ }

			public Settings([NotNull] SettingsMemento memento)
			{
				this.SortDirection = memento.SortDirection;
				this.SortProperty = memento.SortProperty;
			}

			public ListSortDirection SortDirection { get; set; }
			public string SortProperty { get; set; }

			public string Id => Signature;

			public IMemento CreateMemento()
			{
				return new SettingsMemento()
				{
					SortDirection = this.SortDirection,
					SortProperty  = this.SortProperty,
					Id            = this.Id
				};
			}
		}

		[ProtoContract]
		private sealed class SettingsMemento : IMemento
		{
			/// <summary>
			/// Protobuf field numbers 1, 2 and 100 identify stored values; changing them leaves
			/// earlier saved settings unreadable.
			/// </summary>
			[ProtoMember(1)]
			public ListSortDirection SortDirection { get; set; }

			[ProtoMember(2)]
			public string SortProperty { get; set; }

			[ProtoMember(100)]
			public string Id { get; set; }
		}

		public static class Messages
		{
			public sealed class SortedMessage : GalaSoft.MvvmLight.Messaging.MessageBase
			{
				public SortedMessage
				(
					[NotNull] ArchiveViewModel archive,
					SortDescription            sortDescription
				)
				{
					this.Archive         = archive;
					this.SortDescription = sortDescription;
				}

				public ArchiveViewModel Archive          { get; }
				public SortDescription  SortDescription { get; }

			}
		}
	}
}

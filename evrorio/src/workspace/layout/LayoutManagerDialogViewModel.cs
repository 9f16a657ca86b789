/*
 * Backs the layout manager dialog by loading every stored layout into Items and editing that list
 * in memory. Changes are written to the data store only by Commit, which Submit and Load run.
 * _storedNames remembers the name each entry was loaded under, so Commit can match stored Layout
 * records to entries even after a rename. Stored layouts with no matching entry are deleted with
 * their LayoutData, and a Deleted message is sent. Dirty entries are stored, and renamed ones have
 * their LayoutData moved to the new name. Load sends a LoadRequest message carrying the model and
 * its data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using evrorio.annotations;
using evrorio.configuration;
using evrorio.corelib.asyncex.command;
using evrorio.corelib.localization;
using evrorio.corelib.service;
using evrorio.corelib.service.datastore.abstracts;


namespace evrorio.workspace.layout {

	public sealed class LayoutManagerDialogViewModel : ViewModelBase {
		[NotNull]
		readonly IDataStoreService _service;

		/// <summary>
		/// The name each listed layout is stored under, which stays the old one after a rename until
		/// Commit moves it.
		/// </summary>
		readonly Dictionary<LayoutViewModel, string> _storedNames = new Dictionary<LayoutViewModel, string>();


		LayoutViewModel _selectedItem;
		public LayoutViewModel SelectedItem {
			get { return _selectedItem; }
			set { Set(ref _selectedItem, value); }
		}

		int _selectedItemIndex;
		public int SelectedItemIndex {
			get { return _selectedItemIndex; }
			set { Set(ref _selectedItemIndex, value); }
		}


		public AsyncCommand<ObservableCollection<LayoutViewModel>> Items { get; private set; }
		ObservableCollection<LayoutViewModel> ItemsResult {
			// Null until Items has an execution with a result; each CanExecute checks it before
			// the list is touched.
			get { return Items.Execution?.Result; }
		}


		public LayoutManagerDialogViewModel() {
			// In the designer, the service lookup is skipped, so _service, Commands and Items stay
			// null.
			if (IsInDesignMode) { return; }

			_service = ServiceManager.GetInstance<IDataStoreService>();
			if (_service == null) {
				throw new InvalidOperationException("NOT FOUND 'IDataStoreService'");
			}

			Commands = new CommandCollection(this);

			// Loading starts as soon as the view model is built.
			Items = AsyncCommand.Create(LoadItemsAsync);
			Items.Execute(null);
		}

		async Task<ObservableCollection<LayoutViewModel>> LoadItemsAsync() {
			var items = new ObservableCollection<LayoutViewModel>();
			foreach (var x in await _service.FindAllAsync<Layout>()) {
				var y = new LayoutViewModel(x);
				_storedNames[y] = x.Name;
				items.Add(y);
			}
			return items;
		}

		void Commit() {
			// Without a loaded list there is nothing to compare against, so nothing is written.
			if (ItemsResult == null) { return; }

			// Iterates the stored records rather than the list and matches by stored name. For
			// example, an entry renamed from "A" to "B" still matches record "A".
			foreach (var x in _service.FindAll<Layout>()) {
				var y = ItemsResult.FirstOrDefault(_ => _storedNames[_] == x.Name);
				if (y == null) {
					// Remove
					_service.Delete(x);
					var data = _service.Load<LayoutData>(x.Name);
					_service.Delete(data);
					// Update Repository
					MessengerInstance.Send(new LayoutManagerDialogMessages.Deleted(x, data));
				} else {
					if (!y.IsDirty) { continue; }

					// Stores the model under its new name first; the record under the old name is
					// removed only after the data has moved.
					_service.Store(y.Model);
					if (y.Name != x.Name) {
						// Renamed: the data moves to the new name, then the old records go.
						var data = _service.Load<LayoutData>(x.Name);
						if (data != null) {
							// Re-keys the layout data so it is stored under the new name.
							data.Id = y.Name;
							_service.Store(data);
						}
						_service.Delete(x);
						_service.Delete<LayoutData>(x.Name);
						// Afterwards the entry matches the record under its new name on a later
						// Commit.
						_storedNames[y] = y.Name;
					}
				}
			}
		}

		#region Commands

		public CommandCollection Commands { get; private set; }
		public sealed class CommandCollection {
			public ICommand Delete { get; private set; }
			public ICommand Clear { get; private set; }
			public ICommand Load { get; private set; }
			public ICommand Submit { get; private set; }
			public ICommand Cancel { get; private set; }

			public CommandCollection([NotNull] LayoutManagerDialogViewModel parent) {
				Delete = new RelayCommand(parent.Command_Delete_Execute, parent.Command_Delete_CanExecute);
				Clear = new RelayCommand(parent.Command_Clear_Execute, parent.Command_Clear_CanExecute);
				Load = new RelayCommand(parent.Command_Load_Execute, parent.Command_Load_CanExecute);
				Submit = new RelayCommand(parent.Command_Submit_Execute);
				Cancel = new RelayCommand(parent.Command_Cancel_Execute);
			}
		}

		void Command_Delete_Execute() {
			var index = SelectedItemIndex;
			ItemsResult.RemoveAt(index);

			// After a removal, the selection moves to the item that took the removed one's place,
			// or wraps to the first item. With three items, deleting index 2 leaves Count 2, then
			// Min gives 2 and 2 % 2 gives 0. Deleting index 0 selects the former second item.
			index = Math.Min(index, ItemsResult.Count);
			if (ItemsResult.Count == 0) {
				SelectedItem = null;
			} else {
				index = index % ItemsResult.Count;
				SelectedItem = ItemsResult[index];
			}
		}
		bool Command_Delete_CanExecute() {
			return ItemsResult != null && ItemsResult.Count > 0 && SelectedItem != null;
		}

		void Command_Clear_Execute() {
			ItemsResult.Clear();
			SelectedItem = null;
		}
		bool Command_Clear_CanExecute() {
			return ItemsResult != null && ItemsResult.Count > 0;
		}

		void Command_Load_Execute() {
			// Uses the stored name because a pending rename has not yet moved the data.
			var layout = _service.Load<LayoutData>(_storedNames[SelectedItem]);
			if (layout == null) {
				AppConfig.Current.ShowErrorDialog("DialogMessage.ItemNotFound", SelectedItem.Name);
				return;
			}

			// The new count and time are persisted by Commit. Any other pending edits and
			// deletions are also written before the load request goes out.
			SelectedItem.LoadCount++;
			SelectedItem.LastLoadTime = DateTime.Now;
			Commit();
			// Update Workspace
			MessengerInstance.Send(new LayoutManagerDialogMessages.LoadRequest(SelectedItem.Model, layout));
		}
		bool Command_Load_CanExecute() {
			return (ItemsResult != null) && (SelectedItem != null);
		}

		void Command_Submit_Execute() {
			Commit();
		}
		void Command_Cancel_Execute() {
			// Cancel only cancels a pending load. It does not call Commit, so in-memory edits are
			// not written.
			Items.SafeCancel();
		}

		#endregion
	}
}

/*
 * Moves a document view model between the items of its archive in response to Home, End, Previous
 * and Next commands. Each command runs a private step that computes a target index from the view
 * model's current index. NavigateToAsync then settles indexes outside the archive according to the
 * configured navigation mode, which may switch to a neighbouring archive, before it sets the index
 * and calls Load.
 */
using System;
using System.Threading.Tasks;
using evrorio.annotations;
using evrorio.configuration;
using evrorio.corelib.asyncex.command;
using evrorio.workspace.abstracts;
using evrorio.workspace.explorer;

namespace evrorio.workspace.controller {
	public sealed class DocumentController {
		private readonly DocumentViewModel _target;

		public DocumentNavigationCommands NavigationCommands {
			get;
		}
		/// <summary>
		/// Navigation is ignored while Archive is null, its Children is null, or Children has not
		/// completed.
		/// </summary>
		private bool CanControl {
			get {
				return _target.Archive?.Children != null && _target.Archive.Children.IsCompleted;
			}
		}

		public DocumentController([NotNull] DocumentViewModel target) {
			_target = target;
			NavigationCommands = new DocumentNavigationCommands(this);
		}

		private async Task GoToHomeItemAsync() {
			if(CanControl) {
				await NavigateToAsync(0);
			}
		}

		private async Task GoToEndItemAsync() {
			if(CanControl) {
				await NavigateToAsync(_target.Archive.Items.Count - 1);
			}
		}

		private async Task GoToPreviousItemAsync() {
			if(CanControl) {
				await NavigateToAsync(_target.CurrentItemIndex - _target.GetPreviousMovement());
			}
		}

		private async Task GoToNextItemAsync() {
			if(CanControl) {
				await NavigateToAsync(_target.CurrentItemIndex + _target.GetNextMovement());
			}
		}

		/// <summary>
		/// For the three handled modes, DoNothing clamps the index and Repeat wraps it. Move opens
		/// the previous or next archive at item 0, or shows a message and changes nothing. Example:
		/// with 10 items, a computed index of 10 becomes 9 under DoNothing and 0 under Repeat,
		/// while Move switches to the next archive.
		/// </summary>
		private async Task NavigateToAsync(int newIndex) {
			var oldArchive = _target.Archive;
			if(newIndex < 0) {
				switch(AppConfig.Current.System.ExplorerNavigationMode) {
				case ExplorerNavigationMode.DoNothing:
					newIndex = Math.Max(0, newIndex);
					break;
				case ExplorerNavigationMode.Repeat:
					// Max keeps an empty archive at index 0 rather than -1.
					newIndex = Math.Max(0, _target.Archive.Items.Count - 1);
					break;
				case ExplorerNavigationMode.Move:
					var back = await ExplorerBringer2.BringIntoBackAsync(_target.Archive);
					if(back != null) {
						// Moving back also lands on item 0 of the previous archive, not on its
						// last item.
						_target.Archive = back.Archive;
						newIndex = 0;
					} else {
						AppConfig.Current.ShowInformationDialog("DialogMessage.CanNotMoveToBack");
						return;
					}
					break;
				}
			} else if(newIndex >= _target.Archive.Items.Count) {
				switch(AppConfig.Current.System.ExplorerNavigationMode) {
				case ExplorerNavigationMode.DoNothing:
					newIndex = Math.Min(_target.Archive.Items.Count - 1, newIndex);
					break;
				case ExplorerNavigationMode.Repeat:
					newIndex = 0;
					break;
				case ExplorerNavigationMode.Move:
					var next = await ExplorerBringer2.BringIntoNextAsync(_target.Archive);
					if(next != null) {
						_target.Archive = next.Archive;
						newIndex = 0;
					} else {
						AppConfig.Current.ShowInformationDialog("DialogMessage.CanNotMoveToNext");
						return;
					}
					break;
				}
			}
			// An unchanged index in the same archive skips the reload, for example Home while
			// already on item 0; after a move to another archive item 0 is always loaded.
			if(_target.CurrentItemIndex == newIndex && _target.Archive == oldArchive) {
				return;
			}
			_target.CurrentItemIndex = newIndex;
			_target.Load();
		}

		public sealed class DocumentNavigationCommands {
			public AsyncCommand<object> HomeItem {
				get;
			}
			public AsyncCommand<object> EndItem {
				get;
			}
			public AsyncCommand<object> PreviousItem {
				get;
			}
			public AsyncCommand<object> NextItem {
				get;
			}
			/// <summary>
			/// Created by the controller's constructor. As a nested class it can wrap the
			/// controller's private navigation methods as async commands.
			/// </summary>
			public DocumentNavigationCommands([NotNull] DocumentController controller) {
				HomeItem = AsyncCommand.Create(controller.GoToHomeItemAsync);
				EndItem = AsyncCommand.Create(controller.GoToEndItemAsync);
				PreviousItem = AsyncCommand.Create(controller.GoToPreviousItemAsync);
				NextItem = AsyncCommand.Create(controller.GoToNextItemAsync);
			}
		}
	}
}

/*
 * Defines a routed UI command for opening a location in Windows Explorer and helper methods that
 * work out which path to open. Setup must run before Register, because Register binds the
 * OpenAsExplorer property, which is null until Setup creates it. Register binds the command to a
 * class and falls back to default handlers that do nothing and report the command unavailable.
 * Helper turns an archive or item view model into a shell path or a select argument, then starts
 * EXPLORER.EXE with it.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

using evrorio.annotations;
using evrorio.configuration;
using evrorio.corelib.localization;


namespace evrorio.workspace.commands {

	public static class ExplorerCommands {
		#region NOT create at first on main thread
		/// <summary>
		/// Creating the command reads its label from AppConfig.Current, so that configuration must
		/// be loaded before this runs.
		/// </summary>
		public static void Setup() {
			OpenAsExplorer = CreateCommand(ExplorerCommandType.OpenAsExplorer);
		}
		#endregion

		public static void Register<T>(ExplorerCommandType commandType,
		                              ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute) {
			// Command types other than OpenAsExplorer are ignored and get no binding.
			switch (commandType) {
				case ExplorerCommandType.OpenAsExplorer:
					CommandManager.RegisterClassCommandBinding(typeof(T), new CommandBinding(
						OpenAsExplorer, 
						executed ?? OpenAsExplorer_Executed,
						canExecute ?? OpenAsExplorer_CanExecute));
					break;
				default:
					break;
			}
		}


		static RoutedUICommand CreateCommand(ExplorerCommandType type) {
			switch (type) {
				case ExplorerCommandType.OpenAsExplorer:
					// A missing UI string falls back to the Text of a new UiString; the command's
					// name is the enum member's name, "OpenAsExplorer".
					return new RoutedUICommand(
						(AppConfig.Current.FindUiString("Explorer.Command.OpenAsExplorer") ?? new UiString()).Text,
						type.ToString(),
						typeof(ExplorerCommands));
				default:
					// Only OpenAsExplorer can be created; any other type throws.
					throw new ArgumentException();
			}
		}


		public static RoutedUICommand OpenAsExplorer { get; private set; }
		static void OpenAsExplorer_Executed(object sender, ExecutedRoutedEventArgs e) { }
		/// <summary>
		/// The default binding keeps the command disabled, so a caller must pass its own handlers
		/// for it to run.
		/// </summary>
		static void OpenAsExplorer_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = false;
		}
		

		public static class Helper {
			#region OPEN EXPLORER
			public static void OpenAsExplorer([NotNull] ArchiveViewModel archive) {
				var path = string.Empty;
				// Archive types not listed here leave the path empty, and the check below returns
				// without starting a process.
				switch (archive.Type) {
					case ArchiveType.Computer:
						path = @"shell:MyComputerFolder";
						break;
					case ArchiveType.Drive:
					case ArchiveType.Folder:
						path = archive.Model.MakeLocation();
						break;
					case ArchiveType.File:
						// for folder in archive
						while (archive != null) {
							if (!archive.Model.CanEdit) {
								archive = archive.Parent;
							} else {
								break;
							}
						}
						if (archive == null) { return; }
						path = archive.Model.MakeLocation();
						break;
				}

				if (string.IsNullOrWhiteSpace(path)) { return; }
				Process.Start("EXPLORER.EXE", path);
			}

			public static bool CanOpenAsExplorer(ArchiveViewModel archive) {
				return archive != null &&
					(archive.Type == ArchiveType.Computer ||
					archive.Type == ArchiveType.Drive ||
					archive.Type == ArchiveType.Folder ||
					archive.Type == ArchiveType.File);
			}
			#endregion

			public static void OpenAsExplorer(ArchiveItemViewModel item) {
				if (item == null) { return; }

				var archive = item.Parent;
				// An item inside a read-only File archive opens the nearest editable ancestor
				// instead. Any other item is opened with /select, so Explorer shows its folder
				// with the item highlighted.
				if (archive.Type == ArchiveType.File && !archive.Model.CanEdit) {
					OpenAsExplorer(archive);
				} else {
					Process.Start("EXPLORER.EXE", string.Format(@"/select,{0}", item.Model.MakeLocation()));
				}
			}
			public static bool CanOpenAsExplorer(ArchiveItemViewModel item) {
				return item != null;
			}
		}
	}
}

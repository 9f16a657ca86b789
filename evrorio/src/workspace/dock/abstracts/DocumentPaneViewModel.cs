/*
 * Base for document panes, adding a title and tooltip that start empty and raise change
 * notification through the inherited Set when they change.
 */
using evrorio.annotations;

namespace evrorio.workspace.dock.abstracts {
	public abstract class DocumentPaneViewModel : PaneViewModel {
		private string _title = string.Empty;
		private string _toolTip = string.Empty;

		[NotNull]
		public string Title {
			get {
				return _title;
			}
			set {
				Set(ref _title, value);
			}
		}
		[NotNull]
		public string ToolTip {
			get {
				return _toolTip;
			}
			set {
				Set(ref _toolTip, value);
			}
		}
	}
}

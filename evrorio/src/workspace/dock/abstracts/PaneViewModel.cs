/*
 * Base view model for dock panes, built on MVVM Light's ViewModelBase, holding selection,
 * activation and a content id. Each setter uses Set, which raises PropertyChanged only when the
 * value actually changes.
 */
using GalaSoft.MvvmLight;
using evrorio.annotations;

namespace evrorio.workspace.dock.abstracts {
	public abstract class PaneViewModel : ViewModelBase {
		private bool _isSelected;
		public bool IsSelected {
			get {
				return _isSelected;
			}
			set {
				Set(ref _isSelected, value);
			}
		}
		private bool _isActive;
		public bool IsActive {
			get {
				return _isActive;
			}
			set {
				Set(ref _isActive, value);
			}
		}
		private string _contentId = string.Empty;
		[NotNull]
		public string ContentId {
			get {
				return _contentId;
			}
			set {
				Set(ref _contentId, value);
			}
		}
	}
}

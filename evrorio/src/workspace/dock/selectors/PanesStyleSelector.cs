/*
 * Picks the tool or document style by pane view model type. Any other item falls back to the base
 * selector, which returns null.
 */
using System.Windows;
using System.Windows.Controls;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.dock.selectors {
	public sealed class PanesStyleSelector : StyleSelector {

		public Style ToolStyle {
			get; set;
		}
		public Style DocumentStyle {
			get; set;
		}

		public override Style SelectStyle(object item, DependencyObject container) {
			if(item is ToolPaneViewModel) {
				return ToolStyle;
			}
			if(item is DocumentPaneViewModel) {
				return DocumentStyle;
			}
			return base.SelectStyle(item, container);
		}
	}
}

/*
 * Passes document panes through unchanged in both directions. For anything else, such as a tool
 * pane or null, it returns Binding.DoNothing, so the bound active-document property is left as it
 * was.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using evrorio.workspace.dock.abstracts;

namespace evrorio.workspace.dock.converters {
	public sealed class ActiveDocumentConverter : IValueConverter {
		public object  Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if(value is DocumentPaneViewModel) {
				return value;
			}
			return Binding.DoNothing;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if(value is DocumentPaneViewModel) {
				return value;
			}
			return Binding.DoNothing;
		}
	}
}

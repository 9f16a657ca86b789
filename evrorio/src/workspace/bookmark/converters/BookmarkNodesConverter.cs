using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark.converters {
	/// <summary>
	/// Bookmark nodes converter.
	/// </summary>
	public sealed class BookmarkNodesConverter : IValueConverter {
		/// <summary>
		/// Interface.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="targetType">Target type.</param>
		/// <param name="parameter">Parameter.</param>
		/// <param name="culture">Specific culture.</param>
		/// <returns>Converted object.</returns>
		/// <inheritdoc />
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Any read-only collection of nodes is accepted. Any other value leaves the target
			// unchanged.
			var nodes = value as IReadOnlyCollection<BookmarkNodeViewModel>;
			if(nodes == null) {
				return Binding.DoNothing;
			}

			// Without a BookmarkNodeType parameter, the same collection instance passes through
			// unfiltered.
			if(parameter == null || !(parameter is BookmarkNodeType)) {
				return value;
			}

			var filter = (BookmarkNodeType)parameter;

			// The filtered result is a new collection, so changes to the source after conversion
			// are not reflected until the binding converts again.
			return new ObservableCollection<BookmarkNodeViewModel>(nodes.Where(x => x.Type == filter));
		}


		/// <summary>
		/// Interface.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="targetType">Target type.</param>
		/// <param name="parameter">Parameter.</param>
		/// <param name="culture">Specific culture.</param>
		/// <returns>Throws NotSupportedException always.</returns>
		/// <inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}

/*
 * Gives the item containers of an items control alternating background brushes while the grid
 * setting is on.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using evrorio.configuration;

namespace evrorio.workspace.converters {
	/// <summary>
	/// Derives from DependencyObject so both brushes can be set or bound as dependency properties
	/// where the converter is declared.
	/// </summary>
	public sealed class GridBackgroundConverter : DependencyObject, IValueConverter {
		public static readonly DependencyProperty PatternBrushEvenProperty = DependencyProperty.Register("PatternBrushEven", typeof(Brush), typeof(GridBackgroundConverter), new PropertyMetadata(Brushes.Transparent));
		public static readonly DependencyProperty PatternBrushOddProperty = DependencyProperty.Register("PatternBrushOdd", typeof(Brush), typeof(GridBackgroundConverter), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(237, 243, 254))));
		public Brush PatternBrushEven {
			get {
				return (Brush)GetValue(PatternBrushEvenProperty);
			}
			set {
				SetValue(PatternBrushEvenProperty, value);
			}
		}
		public Brush PatternBrushOdd {
			get {
				return (Brush)GetValue(PatternBrushOddProperty);
			}
			set {
				SetValue(PatternBrushOddProperty, value);
			}
		}

		/// <summary>
		/// The value must be an item container, and its owning ItemsControl supplies its index:
		/// index 3 gives PatternBrushOdd and index 4 gives PatternBrushEven. Binding.DoNothing,
		/// returned when the grid is off or no index is found, leaves the target's current value in
		/// place instead of clearing it.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if(AppConfig.Current.System.IsGridVisible == false) {
				return Binding.DoNothing;
			}
			int itemIndex = -1;
			if(value is DependencyObject) {
				var d = (DependencyObject)value;
				var itemsControl = ItemsControl.ItemsControlFromItemContainer(d);
				if(itemsControl != null) {
					itemIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(d);
				}
			}
			if(itemIndex == -1) {
				return Binding.DoNothing;
			}
			if(itemIndex % 2 != 0) {
				return PatternBrushOdd;
			}
			return PatternBrushEven;
		}
		/// <summary>
		/// Only one-way bindings are supported.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}

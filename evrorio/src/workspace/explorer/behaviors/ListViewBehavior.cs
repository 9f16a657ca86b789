/*
 * Attached property that, when set to true on a ListView, scrolls the list so its newly selected
 * item comes into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using evrorio.annotations;

namespace evrorio.workspace.explorer.behaviors {
	public class ListViewBehavior {
		public static readonly DependencyProperty IsAutoScrollToSelectedItemProperty = DependencyProperty.RegisterAttached("IsAutoScrollToSelectedItem", typeof(bool), typeof(ListViewBehavior), new UIPropertyMetadata(false, OnIsAutoScrollToSelectedItemChanged));

		public static bool GetIsAutoScrollToSelectedItem([NotNull] ListView listView) {
			return (bool)listView.GetValue(IsAutoScrollToSelectedItemProperty);
		}

		public static void SetIsAutoScrollToSelectedItem([NotNull] ListView listView, bool value) {
			listView.SetValue(IsAutoScrollToSelectedItemProperty, value);
		}

		/// <summary>
		/// Change callbacks fire only when the value actually changes, so setting true again does
		/// not subscribe the handler twice.
		/// </summary>
		private static void OnIsAutoScrollToSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var listView = d as ListView;
			if(listView == null) {
				return;
			}

			if((e.NewValue is bool) == false) {
				return;
			}

			if((bool)e.NewValue) {
				listView.SelectionChanged += OnListViewSelectionChanged;
			} else {
				listView.SelectionChanged -= OnListViewSelectionChanged;
			}
		}

		private static void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e) {
			// SelectionChanged bubbles, so selections made in nested selectors inside the items
			// are ignored here.
			if(sender != e.OriginalSource) {
				return;
			}

			var view = e.OriginalSource as ListView;
			if(view?.SelectedItem != null) {
				try {
					// The scroll is run on the UI thread through MVVM Light's DispatcherHelper,
					// and any exception it throws is swallowed.
					DispatcherHelper.CheckBeginInvokeOnUI(() => view.ScrollIntoView(view.SelectedItem));
				} catch(Exception) {
					//Does't care
				}
			}
		}
	}
}

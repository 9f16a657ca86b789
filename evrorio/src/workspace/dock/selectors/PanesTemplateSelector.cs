/*
 * Maps each known workspace view model type to the data template set for it. Checks run in order
 * and the first matching type wins. An item of an unlisted type goes to the base
 * DataTemplateSelector, which returns null. A listed type whose template was never set also yields
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using evrorio.workspace.bookmark;
using evrorio.workspace.explorer;
using evrorio.workspace.tools;
using evrorio.workspace.viewer;

namespace evrorio.workspace.dock.selectors {
	public sealed class PanesTemplateSelector : DataTemplateSelector {

		public DataTemplate BookmarkTemplate {
			get; set;
		}
		public DataTemplate ExplorerTemplate {
			get; set;
		}
		public DataTemplate ArchiveListTemplate {
			get; set;
		}
		public DataTemplate ItemListTemplate {
			get; set;
		}
		public DataTemplate CacheMonitorTemplate {
			get; set;
		}
		public DataTemplate PictureTemplate {
			get; set;
		}

		public override DataTemplate SelectTemplate(object item, DependencyObject container) {
			if(item is BookmarkViewModel) {
				return BookmarkTemplate;
			}
			if(item is ExplorerViewModel) {
				return ExplorerTemplate;
			}
			if(item is ArchiveListViewModel) {
				return ArchiveListTemplate;
			}
			if(item is ItemListViewModel) {
				return ItemListTemplate;
			}
			if(item is CacheMonitorViewModel) {
				return CacheMonitorTemplate;
			}
			if(item is PictureDocumentViewModel) {
				return PictureTemplate;
			}
			return base.SelectTemplate(item, container);
		}
	}
}

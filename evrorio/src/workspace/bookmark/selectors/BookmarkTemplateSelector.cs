using System.Windows;
using System.Windows.Controls;
using evrorio.annotations;

namespace evrorio.workspace.bookmark.selectors {
	/// <summary>
	/// Bookmark template selector.
	/// </summary>
	public sealed class BookmarkTemplateSelector : DataTemplateSelector {
		/// <summary>
		/// Folder template.
		/// </summary>
		[CanBeNull]
		public DataTemplate FolderTemplate { get; set; }


		/// <summary>
		/// Item template.
		/// </summary>
		[CanBeNull]
		public DataTemplate ItemTemplate { get; set; }


		/// <summary>
		/// Interface.
		/// </summary>
		/// <param name="item">Item.</param>
		/// <param name="container">Container.</param>
		/// <returns>Data template.</returns>
		/// <inheritdoc />
		public override DataTemplate SelectTemplate(object item, DependencyObject container) {
			// Folders and items each get their own template. Either one may be unset.
			if(item is BookmarkFolderViewModel) {
				return FolderTemplate;
			}

			if(item is BookmarkItemViewModel) {
				return ItemTemplate;
			}

			// Nodes of any other type fall back to the base selector.
			return base.SelectTemplate(item, container);
		}
	}
}

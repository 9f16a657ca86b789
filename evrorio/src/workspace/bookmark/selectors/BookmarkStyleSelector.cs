using System.Windows;
using System.Windows.Controls;
using evrorio.annotations;

namespace evrorio.workspace.bookmark.selectors
{
    /// <summary>
    /// Custom conditional styles.
    /// </summary>
    public sealed class BookmarkStyleSelector : StyleSelector
    {
        /// <summary>
        /// Folder style.
        /// </summary>
        [CanBeNull]
        public Style FolderStyle { get; set; }


        /// <summary>
        /// Item style.
        /// </summary>
        [CanBeNull]
        public Style ItemStyle { get; set; }


        /// <summary>
        /// Select style.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="container">Container.</param>
        /// <returns></returns>
        /// <inheritdoc />
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Folders and items each get their own style. Either one may be unset, and a null
            // style leaves the container on its default.
            if (item is BookmarkFolderViewModel)
            {
                return FolderStyle;
            }

            if (item is BookmarkItemViewModel)
            {
                return ItemStyle;
            }

            // Nodes of any other type fall back to the base selector.
            return base.SelectStyle(item, container);
        }
    }
}

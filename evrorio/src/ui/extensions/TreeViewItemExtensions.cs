/*
 * Finds a TreeViewItem's depth by counting TreeViewItem ancestors up the visual tree. The walk
 * skips other visuals and stops at a TreeView. Items directly under the tree get 0, and their
 * children 1. Each level adds one recursive call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evrorio.ui.extensions
{
    public static class TreeViewItemExtensions
    {
        public static int GetDepth(this TreeViewItem self)
        {
            TreeViewItem parent;
            while ((parent = GetParent(self)) != null)
            {
                return GetDepth(parent) + 1;
            }
            return 0;
        }

        private static TreeViewItem GetParent(DependencyObject item)
        {
            var parent = VisualTreeHelper.GetParent(item);

            // A TreeView ends the walk with null, because the "as" cast fails, which is what makes
            // top-level items depth 0.
            while (parent != null && !(parent is TreeViewItem || parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }
    }
}

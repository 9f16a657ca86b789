// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// The class name keeps the spelling the project uses.

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public static class Extentions
    {
        /// <summary>
        /// The nearest ancestor of type T, walking up the visual tree (the logical tree for
        /// elements that are not visuals, such as a Run); null if there is none. The element
        /// itself is not considered.
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject dependencyObject)
            where T : class
        {
            DependencyObject current = dependencyObject;
            while (current != null)
            {
                current = current is Visual || current is Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
                if (current is T found)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

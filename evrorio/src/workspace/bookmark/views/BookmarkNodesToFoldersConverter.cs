using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark.views
{
    /// <summary>
    /// Nodes to folder converter.
    /// </summary>
    public sealed class BookmarkNodesToFoldersConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Interface.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <returns></returns>
        /// <inheritdoc />
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter inline, as a markup extension, without
            // declaring a resource.
            return this;
        }


        /// <summary>
        /// Interface.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Specific culture.</param>
        /// <returns>Converted object.</returns>
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a ReadOnlyCollection of nodes, or a subclass such as the observable root
            // collection, is converted. Any other value, null included, leaves the target
            // unchanged.
            if (!(value is ReadOnlyCollection<BookmarkNodeViewModel> source))
            {
                return Binding.DoNothing;
            }

            // The result is a plain list, so nodes added to the source later only show up when the
            // binding converts again.
            var folders = source.Where(x => x is BookmarkFolderViewModel).ToList();
            // Folders are always shown by name, ascending, no matter how the main list is sorted.
            folders.Sort(new BookmarkNodeComparer(new SortDescription("Name", ListSortDirection.Ascending)));
            return folders;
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
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}

/*
 * WPF converters that order archive collections for display in the explorer tree.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using evrorio.FileManager;

using evrorio.annotations;

namespace evrorio.workspace.explorer
{
    /// <summary>
    /// values[0] is the collection, values[1] is an ExplorerSortProperty and values[2] is a
    /// ListSortDirection. Input that is not an archive collection yields Binding.DoNothing, so the
    /// target keeps its current value. Collections of zero or one element are returned as they are.
    /// </summary>
    public sealed class ExplorerSortedArchivesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = values[0] as ObservableCollection<ArchiveViewModel>;
            if (collection == null)
            {
                return Binding.DoNothing;
            }
            if (collection.Count <= 1)
            {
                return collection;
            }
            var property = (ExplorerSortProperty)values[1];
            var direction = (ListSortDirection)values[2];
            // The first element's Parent is used as the owner of the whole collection. That parent
            // is asked to sort its subarchives, and its Subarchives list is returned instead of
            // the input.
            var sortOrigin = collection.First().Parent;
            sortOrigin.SortSubarchives(new SortDescription(property.ToString(), direction), false);
            return sortOrigin.Subarchives;
        }

        /// <summary>
        /// Conversion is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class CollectionViewFactoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var archives = value as ObservableCollection<ArchiveViewModel>;
            if (archives == null)
            {
                return Binding.DoNothing;
            }

            // OrderBy builds a new deferred sequence ordered by DisplayName through
            // NaturalStringComparer. The source collection itself is not reordered.
            return archives.OrderBy(x => x.DisplayName, new NaturalStringComparer());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

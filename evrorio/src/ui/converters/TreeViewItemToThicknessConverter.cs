/*
 * Turns a TreeViewItem into a left-only margin of MarginLeft plus Indent times its depth. For
 * example, MarginLeft 4, Indent 19 and depth 2 give a left margin of 42. A null or
 * non-TreeViewItem value gives zero thickness, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using evrorio.ui.extensions;

namespace evrorio.ui.converters
{
    [ValueConversion(typeof (TreeViewItem), typeof (Thickness))]
    public sealed class TreeViewItemToThicknessConverter : IValueConverter
    {
        public Double Indent { get; set; } = 1.0;

        public Double MarginLeft { get; set; }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var item = value as TreeViewItem;

            if (item == null)
            {
                return new Thickness(0);
            }

            return new Thickness(MarginLeft + Indent * item.GetDepth(), 0, 0, 0);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

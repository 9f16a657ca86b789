/*
 * Turns a read-only collection of WPF validation errors into a transparent, borderless ListBox
 * that lists them, so the errors can be bound as content. Any other input returns
 * Binding.DoNothing, which leaves the target unchanged, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace evrorio.validation.converters
{
    /// <summary>
    /// <see cref="System.Collections.Generic.IReadOnlyCollection{ValidationError}"/>をItemsControlのItemsSorceへのBindingとして使えるようにするコンバータ.
    /// </summary>
    public sealed class ValidationErrorsToContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var src = value as System.Collections.Generic.IReadOnlyCollection<ValidationError>;
            if (src == null)
            {
                return Binding.DoNothing;
            }

            // UIで見栄えを良くするために、デフォルトスタイルを置き換えておく
            return new ListBox { ItemsSource = src, Background = Brushes.Transparent, BorderThickness = new System.Windows.Thickness(0) };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

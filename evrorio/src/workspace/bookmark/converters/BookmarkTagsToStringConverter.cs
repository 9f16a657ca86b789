using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using evrorio.configuration;
using evrorio.corelib.extensions;

namespace evrorio.workspace.bookmark.converters
{
    /// <summary>
    ///    Bookmark item conveter.
    /// </summary>
    [ValueConversion(typeof(BookmarkItemViewModel), typeof(string))]
    public sealed class BookmarkTagsToStringConverter : IValueConverter
    {
        /// <summary>
        ///     Interface.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Converted object.</returns>
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Binds to the whole item rather than its tag list. Anything else leaves the target
            // unchanged.
            var input = value as BookmarkItemViewModel;
            if (input == null) {
                return Binding.DoNothing;
            }

            var str = string.Empty;
            // Joins the tag names with ", " and no trailing separator. Tags A, B and C give "A, B,
            // C". No tags give an empty string.
            for(var i = 0 ; i < input.Tags.Count ; ++i) {
                var tag = input.Tags[i];

                str += tag.Name;

                bool doAddSeparator = (i + 1) != input.Tags.Count;
                if(doAddSeparator) {
                    str += ", ";
                }

            }

            return str;
        }


        /// <summary>
        ///     Interface.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Binding.DoNothing always.</returns>
        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // The conversion is one-way, and edits made in the target never reach the item.
            return Binding.DoNothing;
        }
    }
}

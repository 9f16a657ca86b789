/*
 * Turns a bound value into a ContentControl carrying a localized text and tooltip. The lookup key
 * is the converter parameter, a dot and the value. For example, parameter "Mode" and value Fast
 * give "Mode.Fast".
 */
using System;
using System.Windows.Data;
using evrorio.configuration;
using evrorio.corelib.localization;

namespace evrorio.ui.controls.behaviors
{
	public sealed class EnumValueToLidContentConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null parameter or value adds nothing, so a null parameter yields ".Fast". A key
            // that is not found returns Binding.DoNothing, which leaves the target unchanged.
            // ConvertBack throws.
            var lid = parameter + "." + value;

            if (AppConfig.Current.FindUiString(lid) is UiString uiString)
            {
                return new System.Windows.Controls.ContentControl() { Content = uiString.Text, ToolTip = uiString.ToolTip };
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Inverts a bool in both directions for two-way bindings. Null or any non-bool value counts as
 * false, so it converts to true.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;

    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}

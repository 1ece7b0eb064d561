/*
 * Maps true to TrueColor and anything else, including null, to FalseColor. ConvertBack returns
 * true only for a color exactly equal to TrueColor.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;

    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { set; get; } = Color.Black;

        public Color FalseColor { set; get; } = Color.Gray;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color && (Color)value == TrueColor;
        }
    }
}

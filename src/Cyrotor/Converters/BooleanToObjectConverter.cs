/*
 * A binding converter that maps a bool to one of two configurable objects, TrueObject or
 * FalseObject, and maps a string back to true only when it equals TrueObject.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;

    public class BooleanToObjectConverter : IValueConverter
    {
        public object TrueObject { set; get; }

        public object FalseObject { set; get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-bool value give null instead of either configured object.
            if (!(value is bool))
            {
                return null;
            }

            return ((bool)value) ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valStr = value as string;
            if (valStr == null)
            {
                return false;
            }

            // This uses string.Equals(object), so it is true only when TrueObject is itself a
            // string with the same characters, compared ordinally. Any other value, including
            // non-string input, yields false.
            return valStr.Equals(TrueObject);
        }
    }
}

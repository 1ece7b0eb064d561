/*
 * A binding converter that reads a string as a bool, treating only "true", "yes" and "ok" in any
 * letter case as true, and writes a bool back as "true" or "false".
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;

    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// ToLower uses the current culture. A null value leaves strValue null, so it ends up
			// false.
			var strValue = value?.ToString().ToLower();
			if (strValue == "true" || strValue == "yes" || strValue == "ok")
			{
				return true;
			}
			return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// Expects a boxed bool.
			if ((bool)value == true)
			{
				return "true";
			}
			return "false";
        }
    }
}

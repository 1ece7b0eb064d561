/*
 * A binding converter that scales a double by a factor given as the converter parameter and rounds
 * the result to an int; ConvertBack divides by the same factor.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    
    class DoubleToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double scaleFactor;
            // A missing or unparseable parameter leaves the factor at 1, so the value is only
            // rounded.
            if (!Double.TryParse(parameter as string, out scaleFactor))
            {
                scaleFactor = 1;
            }

            // Math.Round uses banker's rounding by default, so 2.5 becomes 2. Example: value 3.7
            // with parameter "2" gives 7.4, which rounds to 7. The value must be a boxed double.
            return (int)System.Math.Round(scaleFactor * (double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           double scaleFactor;
            if (!Double.TryParse(parameter as string, out scaleFactor))
            {
                scaleFactor = 1;
            }

            // Division is done in double, so 7 with parameter "2" gives 3.5, not an int.
            return (int)(value) / scaleFactor;
        }
    }
}

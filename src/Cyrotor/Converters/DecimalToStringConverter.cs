/*
 * A binding converter between a boxed decimal and its text. Null, a wrong type or text that does
 * not parse all fall back to zero instead of raising an error.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;

    public class DecimalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
                return "0";
            
            decimal number = 0;
            try {
                // Unboxing succeeds only for a boxed decimal. A boxed int or double throws, the
                // catch swallows it, and number stays 0, so the result is "0".
                number = (decimal)value;
            }
            catch(Exception)
            {
                
            }
            
            // This formats with the current thread culture; the culture argument is not used.
            return number.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strVal = value as string;
            // Null, non-string and empty input all become "0", giving decimal zero.
            if(string.IsNullOrEmpty(strVal))
                strVal = "0";

            decimal result;
            if(decimal.TryParse(strVal, out result))
                return result;

            // Unparseable text returns a boxed int 0 rather than a decimal.
            return 0;
        }
    }
}

/*
 * A one-way binding converter that pulls the tapped item out of ItemTappedEventArgs, so a command
 * can receive the item itself rather than the event args.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;

    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var args = value as ItemTappedEventArgs;
            // Null or any other type throws ArgumentException rather than returning null.
            if (!(value is ItemTappedEventArgs))
            {
                throw new ArgumentException("Expected TappedEventArgs as value", "value");
            }

            return args.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

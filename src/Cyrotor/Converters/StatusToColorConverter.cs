/*
 * A one-way binding converter that maps a status text to a display color. The static helper can
 * also be called directly from code.
 */
namespace Cyrotor.Converters
{
    using Xamarin.Forms;
    using System;
    using System.Globalization;
    
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			var display = "Standard";
			// Null is treated as "Standard", which maps to black.
			if (value == null)
				display = "Standard";
			else
				display = value.ToString();

			return ConvertStatusText2Color(display);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

		/// <summary>
		/// Matching is exact and case-sensitive, so "open" or "Open " falls to the default.
		/// "Standard", "Completed" and any unknown text all return black, and "Addition" and
		/// "Accepted" share one color.
		/// </summary>
		public static Color ConvertStatusText2Color(string status)
        {
            switch (status)
            {
				case "Standard":
					return Color.Black;
                case "Absent":
                    return Color.FromHex("#F40331");
                case "Addition":
                    return Color.FromHex("#F403A9");
                case "Pending":
                    return Color.FromHex("#0331F4");
                case "Open":
                    return Color.FromHex("#567D02");
                case "In-Process":
                    return Color.FromHex("#C603F4");
                case "Completed":
                    return Color.Black;
                case "Submitted":
                    return Color.FromHex("#02557A");
                case "Accepted":
                    return Color.FromHex("#F403A9");
                case "Skipped":
                    return Color.FromHex("#F44E03");
                case "Partial":
                    return Color.FromHex("#F4C703");
                default:
                    return Color.Black;
            }
        }
    }
}

/*
 * Checks the app's XAML helpers outside any running app: value converters in both directions, the
 * conversion from Win32 colour references to Xamarin colours, and two entry behaviours. Every
 * converter call uses the invariant culture, so number text doesn't change with the machine's
 * locale. The asserts record the expected output for unusual input as well, such as null, wrong
 * types and unparsable text.
 */
using System;
using System.Globalization;
using System.Linq;
using Cyrotor.Behaviors;
using Cyrotor.Converters;
using Xamarin.Forms;
using Xunit;

namespace GARRILIX.Tests
{
    public class ViewHelpersTests
    {
        static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        [Fact]
        public void StatusTextsHaveTheirColours()
        {
            var converter = new StatusToColorConverter();
            Assert.Equal(Color.FromHex("#567D02"), converter.Convert("Open", typeof(Color), null, Culture));
            Assert.Equal(Color.FromHex("#C603F4"), converter.Convert("In-Process", typeof(Color), null, Culture));
            Assert.Equal(Color.FromHex("#F403A9"), converter.Convert("Accepted", typeof(Color), null, Culture));
            // Null and any unlisted status both fall back to black.
            Assert.Equal(Color.Black, converter.Convert(null, typeof(Color), null, Culture));
            Assert.Equal(Color.Black, converter.Convert("unknown", typeof(Color), null, Culture));
        }

        [Fact]
        public void ValueConvertersGoBothWays()
        {
            var toObject = new BooleanToObjectConverter { TrueObject = "Yes", FalseObject = "No" };
            Assert.Equal("Yes", toObject.Convert(true, null, null, Culture));
            Assert.Equal("No", toObject.Convert(false, null, null, Culture));
            // Only real bools are converted; the string "true" yields null.
            Assert.Null(toObject.Convert("true", null, null, Culture));
            Assert.Equal(true, toObject.ConvertBack("Yes", null, null, Culture));
            // Any value that isn't TrueObject converts back to false.
            Assert.Equal(false, toObject.ConvertBack(1, null, null, Culture));

            var decimalText = new DecimalToStringConverter();
            Assert.Equal("2.5", decimalText.Convert(2.5M, null, null, Culture));
            Assert.Equal("0", decimalText.Convert(null, null, null, Culture));
            // Only decimals are formatted; a double gives "0" the same as null.
            Assert.Equal("0", decimalText.Convert(2.5, null, null, Culture));
            Assert.Equal(3.25M, decimalText.ConvertBack("3.25", null, null, Culture));
            Assert.Equal(0M, decimalText.ConvertBack("", null, null, Culture));
            Assert.Equal(0, decimalText.ConvertBack("abc", null, null, Culture));

            // Created from its assembly-qualified name in the CRM assembly instead of by a direct
            // type reference.
            var doubleToInt = (IValueConverter)Activator.CreateInstance(Type.GetType("Cyrotor.Converters.DoubleToIntConverter, CRM"));
            // The parameter is a multiplier: 2.46 × 10 = 24.6, which rounds to 25; with no
            // parameter 2.46 becomes 2, and ConvertBack divides, so 25 / 10 = 2.5.
            Assert.Equal(25, doubleToInt.Convert(2.46, null, "10", Culture));
            Assert.Equal(2, doubleToInt.Convert(2.46, null, null, Culture));
            Assert.Equal(2.5, doubleToInt.ConvertBack(25, null, "10", Culture));

            var stringToBoolean = new StringToBooleanConverter();
            // "Yes", "OK" and "TRUE" all count as true, so matching ignores case; any other text
            // is false.
            Assert.Equal(new object[] { true, true, true, false }, new[] { "Yes", "OK", "TRUE", "no" }.Select(s => stringToBoolean.Convert(s, null, null, Culture)));
            Assert.Equal(false, stringToBoolean.Convert(null, null, null, Culture));
            Assert.Equal("false", stringToBoolean.ConvertBack(false, null, null, Culture));

            var negation = new BooleanNegationConverter();
            Assert.Equal(false, negation.Convert(true, null, null, Culture));
            Assert.Equal(true, negation.ConvertBack(false, null, null, Culture));
            var toColor = new BooleanToColorConverter { TrueColor = Color.Green };
            Assert.Equal(Color.Green, toColor.Convert(true, null, null, Culture));
            // Without a FalseColor set, false maps to gray.
            Assert.Equal(Color.Gray, toColor.Convert(false, null, null, Culture));

            var tapped = new ItemTappedEventArgsConverter();
            Assert.Equal("row", tapped.Convert(new ItemTappedEventArgs(null, "row", 0), null, null, Culture));
            // Anything other than ItemTappedEventArgs throws instead of passing through.
            Assert.Throws<ArgumentException>(() => tapped.Convert("row", null, null, Culture));
        }

        [Fact]
        public void ColorRefsBecomeArgbColours()
        {
            // A colour reference stores red in its low byte: 0x563412 gives R 0x12, G 0x34 and B
            // 0x56.
            Assert.Equal(Color.Black, ColorUtil.ColorRefToColor(0));
            Assert.Equal(Color.FromRgb(255, 0, 0), ColorUtil.ColorRefToColor(0x0000FF));
            Assert.Equal(Color.FromRgb(0x12, 0x34, 0x56), ColorUtil.ColorRefToColor(0x563412));
        }

        /// <summary>
        /// An empty subclass, used only to read BindableBehavior's AssociatedObject and
        /// BindingContext.
        /// </summary>
        class ContextProbe : BindableBehavior<Entry>
        {
        }

        [Fact]
        public void BehaviorsFollowTheirEntry()
        {
            var entry = new Entry { BindingContext = "first" };
            entry.Behaviors.Add(new NumericValidationBehavior());
            var probe = new ContextProbe();
            entry.Behaviors.Add(probe);

            // Non-numeric text turns the entry red, and valid decimal text puts back the default
            // colour.
            entry.Text = "abc";
            Assert.Equal(Color.Red, entry.TextColor);
            entry.Text = "42.5";
            Assert.Equal(Color.Default, entry.TextColor);

            Assert.Same(entry, probe.AssociatedObject);
            Assert.Equal("first", probe.BindingContext);
            entry.BindingContext = "second";
            Assert.Equal("second", probe.BindingContext);
            // Once removed, the behaviour stops following the entry's context, so it keeps
            // "second".
            entry.Behaviors.Remove(probe);
            entry.BindingContext = "third";
            Assert.Equal("second", probe.BindingContext);
        }
    }
}

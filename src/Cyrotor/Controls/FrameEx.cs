/*
 * A Frame that copies its border radius and inner background onto the Frame's own CornerRadius and
 * BackgroundColor whenever they change. Its border width is only stored.
 */
namespace Cyrotor.Controls
{
    using Xamarin.Forms;

    /// <summary>
    /// A Frame with a border of its own width and radius around an inner background.
    /// </summary>
    public class FrameEx : Frame
    {
        /// <summary>
        /// The callback runs only when the value changes, so the default 0 is never copied to
        /// CornerRadius. For example, setting 8 makes CornerRadius 8.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create("BorderRadius", typeof(float), typeof(FrameEx), 0f,
                propertyChanged: (b, o, n) => ((FrameEx)b).CornerRadius = (float)n);

        /// <summary>
        /// There is no change callback here, and nothing in this class reads the stored width.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(double), typeof(FrameEx), 0d);

        /// <summary>
        /// Setting BackgroundColor directly later does not update InnerBackground, so the two
        /// values can differ.
        /// </summary>
        public static readonly BindableProperty InnerBackgroundProperty =
            BindableProperty.Create("InnerBackground", typeof(Color), typeof(FrameEx), Color.Default,
                propertyChanged: (b, o, n) => ((FrameEx)b).BackgroundColor = (Color)n);

        public float BorderRadius
        {
            get { return (float)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public Color InnerBackground
        {
            get { return (Color)GetValue(InnerBackgroundProperty); }
            set { SetValue(InnerBackgroundProperty, value); }
        }
    }
}

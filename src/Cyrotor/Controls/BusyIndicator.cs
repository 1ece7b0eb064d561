/*
 * A full-screen overlay that dims the page and shows a framed label above a spinning activity
 * indicator while IsBusy is true. It starts hidden. OnPropertyChanged watches the two bindable
 * properties: it shows or hides every part together when IsBusy changes, and copies BusyText into
 * the label. The overlay has to be placed in an AbsoluteLayout for its full-size bounds to apply.
 */
namespace Cyrotor.Controls
{
    using Xamarin.Forms;

    public class BusyIndicator : ContentView
    {
        public static readonly BindableProperty BusyTextProperty =
            BindableProperty.Create("BusyText", typeof(string), typeof(BusyIndicator), null);
        
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create("IsBusy", typeof(bool), typeof(BusyIndicator), false);

        FrameEx _busyIndicatorFrame;
        Label _busyText;
        ActivityIndicator _busyIndicator;

        public BusyIndicator()
        {
            // The 8-digit hex is ARGB, so 0x80 alpha gives a half-transparent black that dims
            // whatever lies underneath.
            BackgroundColor = Color.FromHex("#80000000");
            // With AbsoluteLayoutFlags.All, the bounds (0,0,1,1) are proportional, so the overlay
            // covers the whole parent AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.All);

            // BusyIndicatorFrame
            _busyIndicatorFrame = new FrameEx
            {
                OutlineColor = Color.FromHex("#01579B"), //  DarkBlue,
                BorderRadius = 12,
                BorderWidth = 4,
                InnerBackground = Color.White,
                WidthRequest = 220,
                HeightRequest = 100,
                Padding = 9,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
			
			var stackLayout = new StackLayout();

			_busyText = new Label 
			{
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
			};
			_busyIndicator = new ActivityIndicator
			{
                Color = Color.Blue,
                VerticalOptions = LayoutOptions.FillAndExpand
			};

			stackLayout.Children.Add(_busyText);
			stackLayout.Children.Add(_busyIndicator);

            _busyIndicatorFrame.Content = stackLayout;


            // Everything starts hidden to match the IsBusy default of false. OnPropertyChanged
            // only runs on a change, so without this step the overlay would stay visible until
            // IsBusy was first set and cleared.
            IsVisible = false;
            _busyIndicator.IsVisible = false;
            _busyIndicator.IsRunning = false;
            _busyText.IsVisible = false;
            _busyIndicatorFrame.IsVisible = false;
            this.Content = _busyIndicatorFrame;

        }

        public string BusyText
        {
            get { return (string)GetValue(BusyTextProperty); }
            set { SetValue(BusyTextProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// The base call comes first so normal property-change notification still happens. The
        /// IsVisible assignments below raise their own nested calls here, but those names match
        /// neither branch, so nothing recurses.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsBusyProperty.PropertyName)
            {
                // The overlay, frame, label and spinner all follow the one flag. IsRunning also
                // stops the animation when the overlay is hidden.
                IsVisible = IsBusy;
                _busyIndicator.IsVisible = IsBusy;
                _busyIndicator.IsRunning = IsBusy;
                _busyText.IsVisible = IsBusy;
                _busyIndicatorFrame.IsVisible = IsBusy;
            }

            if (propertyName == BusyTextProperty.PropertyName)
            {
                // BusyText defaults to null, so the label stays empty until a value is set.
                _busyText.Text = BusyText;
            }
        }

    }
}

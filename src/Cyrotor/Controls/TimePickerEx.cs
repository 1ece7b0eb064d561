/*
 * Shows a dash placeholder label over a hidden native TimePicker in the same grid cell; tapping
 * the label hides it and shows and focuses the picker, and losing focus swaps them back. Times
 * picked flow from the picker into TimeValue, and every TimeValue change flows back into the
 * picker and the label text, with TimeSpan.MinValue meaning no time has been chosen.
 */
using Cyrotor.Helpers;
using System;
using Xamarin.Forms;

namespace Cyrotor.Controls
{
    public class TimePickerEx : ContentView
    {
        #region props

        /// <summary>
        /// TimeSpan.MinValue is the no-time value that OnPropertyChanged renders as dashes; the
        /// two-way default lets a bound view model receive picked times.
        /// </summary>
        public static readonly BindableProperty TimeValueProperty = BindableProperty.Create("TimeValue", typeof(TimeSpan),
            typeof(TimePickerEx), TimeSpan.MinValue, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);


        /// <summary>
        /// The default is read from application resources when the type is first initialized, so
        /// Application.Current and its resources must exist by then.
        /// </summary>
        public static readonly BindableProperty TimePickerTextStyleProperty = BindableProperty.Create("TimePickerTextStyle",
            typeof(Style), typeof(TimePickerEx), Application.Current.Resources["LabelMediumStyle"] as Style,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TimePickerTextColorProperty = BindableProperty.Create("TimePickerTextColor",
             typeof(Color), typeof(TimePickerEx), Color.Black, defaultBindingMode: BindingMode.OneWay);

        private LabelEx _timeLabelEx;

        private TimePicker _timePicker;
        #endregion
        public TimePickerEx()
        {
            //Create Label
            _timeLabelEx = new LabelEx
            {
                IsVisible = true,
                Text = "------",
                Style = TimePickerTextStyle,
                Command = new Command(TimeLabelTap),
            };
            // Pointing the label's context at this control lets the two bindings below follow this
            // control's own style and color properties.
            _timeLabelEx.BindingContext = this;


            _timeLabelEx.SetBinding(StyleProperty, "TimePickerTextStyle");
            _timeLabelEx.SetBinding(Label.TextColorProperty, "TimePickerTextColor");
            _timePicker = new TimePicker { IsVisible = false };

            // Picks made in the native dialog reach TimeValue only through this handler.
            _timePicker.PropertyChanged += _timePicker_PropertyChanged;


            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });


            // Label and picker share cell 0,0; the label, added last, draws on top, and only one
            // of them is visible at a time.
            grid.Children.Add(_timePicker, 0, 0);
            grid.Children.Add(_timeLabelEx, 0, 0);


            Content = grid;
        }

        private void _timePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Time")
            {
                // The write-back to the picker in OnPropertyChanged carries the same time, and the
                // setter skips equal values, so this does not loop.
                TimeValue = _timePicker.Time;
            }
        }
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // This runs for any TimeValue change, including ones pushed in by a binding, keeping
            // picker and label in step.
            if (propertyName == TimeValueProperty.PropertyName)
            {
                // For example, the default MinValue shows "------" and leaves the picker as it is
                // (MinValue is no time of day); any other time goes to the picker and shows the
                // helper's formatted text.
                if (TimeValue == TimeSpan.MinValue)
                {
                    _timeLabelEx.Text = "------";
                }
                else
                {
                    _timePicker.Time = TimeValue;
                    _timeLabelEx.Text = DateTimeUtils.TimeSpanToTimeString(TimeValue);
                }
            }
        }

        public void TimeLabelTap()
        {
            TimePickerShow();
        }

        private void TimePickerShow()
        {
            _timeLabelEx.IsVisible = false;
            _timePicker.IsVisible = true;
            _timePicker.Focus();
            // The handler is added on each show and removed in TimePickerClear, so repeated taps
            // never stack handlers.
            _timePicker.Unfocused += timePicker_Unfocused;
        }

        void timePicker_Unfocused(object sender, FocusEventArgs e)
        {
            TimePickerClear();
        }

        private void TimePickerClear()
        {
            _timePicker.IsVisible = false;
            _timeLabelEx.IsVisible = true;
            _timePicker.Unfocused -= timePicker_Unfocused;
        }

        public TimeSpan TimeValue
        {
            get
            {
                return (TimeSpan)GetValue(TimeValueProperty);
            }
            set
            {
                // While the control is disabled, sets through this property, including picks from
                // the picker, are dropped.
                if (!this.IsEnabled)
                {
                    return;
                }
                if (TimeValue != value)
                {
                    SetValue(TimeValueProperty, value);
                }
            }
        }

        public Style TimePickerTextStyle
        {
            get
            {
                return (Style)GetValue(TimePickerTextStyleProperty);
            }
            set
            {
                SetValue(TimePickerTextStyleProperty, value);
            }
        }

        public Color TimePickerTextColor
        {
            get
            {
                return (Color)GetValue(TimePickerTextColorProperty);
            }
            set
            {
                SetValue(TimePickerTextColorProperty, value);
            }
        }



    }
}

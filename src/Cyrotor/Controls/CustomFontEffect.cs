namespace Cyrotor.Controls
{
    using Xamarin.Forms;

    /// <summary>
    /// Names the font file (App.xaml styles: FontAwesome) that a platform renderer loads for the
    /// element's text.
    /// </summary>
    public static class CustomFontEffect
    {
        public static readonly BindableProperty FontFileNameProperty =
            BindableProperty.CreateAttached("FontFileName", typeof(string), typeof(CustomFontEffect), null);

        public static string GetFontFileName(BindableObject view)
        {
            return (string)view.GetValue(FontFileNameProperty);
        }

        public static void SetFontFileName(BindableObject view, string value)
        {
            view.SetValue(FontFileNameProperty, value);
        }
    }
}

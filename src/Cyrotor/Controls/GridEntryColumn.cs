namespace Cyrotor.Controls
{
    using Xamarin.Forms;

    /// <summary>
    /// One column of a GridEntryForm: its header, the item property its cells bind to, the kind of
    /// cell and its width.
    /// </summary>
    public class GridEntryColumn
    {
        public string HeaderText { get; set; }
        public string PropertyName { get; set; }
        public GridEntryColumnType Type { get; set; }
        public GridLength Width { get; set; }
    }
}

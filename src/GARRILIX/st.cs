namespace GARRILIX
{
    /// <summary>
    /// The app's strings. The page names double as navigation names, parameter keys and logger
    /// contexts.
    /// </summary>
    public static class st
    {
        public const string View = "View";
        public const string Remove = "Remove";
        public const string Close = "Close";
        public const string Cancel = "Cancel";
        public const string Tap_to_Select = "Tap to Select";
        public const string Probems_were_encountered = "Problems were encountered";

        public const string PropertyListPage = "PropertyListPage";
        public const string SSListPage = "SSListPage";
        public const string SSPerformancePage = "SSPerformancePage";
        public const string JrSx = "JrSx";
        public const string Property = "Property";
    }
}

namespace ECommerce
{
    /// <summary>
    /// The app's colours, as hex strings, for the XAML.
    /// </summary>
    public static class Settings
    {
        public const string MainColor = "#773CAC";

        public const string MainColorCategory = "#F4A7DC";
    }
}

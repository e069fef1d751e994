namespace ECommerce
{
    /// <summary>
    /// Glyphs of the icon font (the App resource Awesome).
    /// </summary>
    public static class IconFont
    {
        /// <summary>
        /// Map marker.
        /// </summary>
        public const string Address = "\uf3c5";
    }
}

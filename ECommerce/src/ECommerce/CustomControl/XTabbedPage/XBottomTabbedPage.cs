using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ECommerce.CustomControl.XTabbedPage
{
    /// <summary>
    /// A tabbed page whose tabs sit at the bottom of the screen.
    /// </summary>
    public class XBottomTabbedPage : Xamarin.Forms.TabbedPage
    {
        public XBottomTabbedPage()
        {
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
        }

        /// <summary>
        /// The index of the selected tab; setting it selects that tab.
        /// </summary>
        public int SelectedIndexPosition
        {
            get => Children.IndexOf(CurrentPage);
            set => CurrentPage = Children[value];
        }
    }
}

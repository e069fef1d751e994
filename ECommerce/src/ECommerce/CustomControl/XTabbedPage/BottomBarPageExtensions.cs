using Xamarin.Forms;

namespace ECommerce.CustomControl.XTabbedPage
{
    public static class BottomBarPageExtensions
    {
        /// <summary>
        /// The colour of the bottom bar while the page's tab is selected.
        /// </summary>
        public static readonly BindableProperty TabColorProperty =
            BindableProperty.CreateAttached("TabColor", typeof(Color?), typeof(BottomBarPageExtensions), null);

        public static void SetTabColor(this Page page, Color? color)
        {
            page.SetValue(TabColorProperty, color);
        }
    }
}

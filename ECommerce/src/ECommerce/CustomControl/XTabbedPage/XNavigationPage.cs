using Xamarin.Forms;

namespace ECommerce.CustomControl.XTabbedPage
{
    /// <summary>
    /// A navigation page for a tab: the tab shows the title and icon of its root page.
    /// </summary>
    public class XNavigationPage : NavigationPage
    {
        public XNavigationPage(Page root) : base(root)
        {
            Title = root.Title;
            IconImageSource = root.IconImageSource;
        }
    }
}

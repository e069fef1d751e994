using Xamarin.Forms;

namespace ECommerce.CustomControl.XTabbedPage
{
    /// <summary>
    /// Base of the pages shown inside a bottom tab.
    /// </summary>
    public class XNativeBasePageView : ContentPage
    {
    }
}

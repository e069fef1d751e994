using Xamarin.Forms;

namespace ECommerce.CustomControl
{
    /// <summary>
    /// A web view that the Android renderer makes as tall as its content.
    /// </summary>
    public class CustomWebView : WebView
    {
    }
}

/*
 * Makes a CustomWebView resize to fit the page it loads. On first attach, the renderer installs a
 * WebViewClient whose OnPageFinished waits for the native view to report a content height. The
 * client then copies that height into the element's HeightRequest. The client reads the current
 * element through its renderer reference, so it always resizes the element the renderer holds at
 * that moment.
 */
using Android.Content;
using ECommerce.CustomControl;
using ECommerce.Droid.CustomRenderer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(WebViewCustomRenderer))]
namespace ECommerce.Droid.CustomRenderer
{
    public class WebViewCustomRenderer : WebViewRenderer
    {

        /// <summary>
        /// The CustomWebView this renderer draws; its client's page-finished handler resizes it.
        /// </summary>
        private CustomWebView _xwebView;

        private Android.Webkit.WebView _webView;

        public WebViewCustomRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// OnElementChanged
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {

            base.OnElementChanged(e);

            _xwebView = e.NewElement as CustomWebView;
            _webView = Control;

            // The client is installed only when OldElement is null. A later element swap keeps the
            // same client, which picks up the new _xwebView field set above.
            if (e.OldElement == null)
            {
                _webView.SetWebViewClient(new ExtendedWebViewClient(this));
            }
        }

        private class ExtendedWebViewClient : Android.Webkit.WebViewClient
        {
            readonly WebViewCustomRenderer renderer;

            public ExtendedWebViewClient(WebViewCustomRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override async void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                var _xwebView = renderer._xwebView;
                if (_xwebView != null)
                {

                    // Polls up to 10 times at 100 ms, about one second in total. If ContentHeight
                    // is still 0 after that, HeightRequest is set to 0.
                    int retryCount = 10;
                    while (view.ContentHeight == 0 && retryCount-- > 0)
                    {
                        await Task.Delay(100);
                    }

                    _xwebView.HeightRequest = view.ContentHeight;
                }

                base.OnPageFinished(view, url);
            }
        }

    }
}

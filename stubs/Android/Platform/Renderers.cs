// Stands in for the renderers of Xamarin.Forms.Platform.Android: a renderer is an Android view attached to
// its element; it creates its native control and runs OnElementChanged, then OnElementPropertyChanged on each
// change of the element, so custom renderers style native state that the phone and tests can read.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Headless;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>
        /// Only elements that got a renderer through AttachRenderer have one, so this returns null
        /// for any element without an exported renderer, unless it is a tabbed page or scroll view.
        /// Forms on Android gives every shown element a default renderer.
        /// </summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>The renderer the app exported for the element's type; tabbed pages get their tab bar.</summary>
        internal static void AttachRenderer(VisualElement element)
        {
            if (GetRenderer(element) != null)
                return;
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null && element is TabbedPage)
                type = typeof(TabbedPageRenderer);
            if (type == null && element is ScrollView)
                type = typeof(ScrollViewRenderer);
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
            renderers.Add(element, renderer);
            try
            {
                renderer.SetElement(element);
            }
            catch (Exception e)
            {
                AndroidSystem.Crash(e);
            }
        }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public virtual global::Android.Views.View View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// The control is only stored here; it is not added as a child view, as the Forms Android
        /// renderer does.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>An EditText showing the selected item, else the title as a hint.</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new EditText(Context));
            UpdatePicker();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName)
                UpdatePicker();
        }

        void UpdatePicker()
        {
            Control.Hint = Element.Title;
            Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : null;
        }
    }

    /// <summary>An Android WebView loading the element's source.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            if (Element.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(html.BaseUrl, html.Html, "text/html", "UTF-8", null);
            else if (Element.Source is UrlWebViewSource url)
                Control.LoadUrl(url.Url);
        }
    }

    /// <summary>A tabbed page's native view is its bottom tab bar, where badges go.</summary>
    class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        readonly BottomNavigationView bar;

        public TabbedPageRenderer(Context context) : base(context) { bar = new BottomNavigationView(context); }

        public override global::Android.Views.View View => bar;
    }

    /// <summary>A scroll view scrolls at once where ScrollToAsync asks, and reports the scroll finished.</summary>
    class ScrollViewRenderer : VisualElementRenderer<ScrollView>
    {
        public ScrollViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ScrollView> e)
        {
            if (e.OldElement != null)
                e.OldElement.ScrollToRequested -= ScrollTo;
            if (e.NewElement != null)
                e.NewElement.ScrollToRequested += ScrollTo;
        }

        void ScrollTo(object sender, ScrollToRequestedEventArgs e)
        {
            var position = e.Mode == ScrollToMode.Element ? Element.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
            ((IScrollViewController)Element).SetScrolledPosition(position.X, position.Y);
            ((IScrollViewController)Element).SendScrollFinished();
        }
    }
}

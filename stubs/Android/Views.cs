// Stands in for the view side of Mono.Android (Android.Util, Android.Graphics, Android.Views, Android.Widget,
// Android.Webkit, Android.Runtime) and Material's bottom navigation badges: plain objects that keep the state
// the renderers give them, so the phone and tests can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Headless;

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public static class Log
    {
        /// <summary>
        /// Prints to the console and returns 0, where Android writes to logcat and returns the
        /// number of bytes written.
        /// </summary>
        public static int Info(string tag, string msg)
        {
            Console.WriteLine($"I/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Red => new Color(255, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static implicit operator int(Color color) => color.ToArgb();

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] bytes) { Bytes = bytes; }

        public byte[] Bytes { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>Keeps the bytes read; null when the stream holds nothing, as Android answers an undecodable one.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.Length == 0 ? null : new Bitmap(buffer.ToArray());
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }

        public void SetColor(int argb) => Color = argb;
        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetStroke(int width, int color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color) { Color = color; }

        public Android.Graphics.Color Color { get; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { Center = 17 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public Drawable Background { get; set; }

        public void SetBackground(Drawable background) => Background = background;

        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new ColorDrawable(color);
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public string Hint { get; set; }
        public float TextSize { get; private set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public Android.Views.GravityFlags Gravity { get; set; }
        public Android.Graphics.Color HintTextColor { get; private set; }

        /// <summary>
        /// Keeps the size as given and drops the unit, where Android converts it to pixels, so
        /// TextSize here is not in pixels.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
        /// <summary>
        /// Drops the typeface and keeps only the style, where Android applies both.
        /// </summary>
        public void SetTypeface(Typeface typeface, TypefaceStyle style) => TypefaceStyle = style;
        public void SetHintTextColor(Android.Graphics.Color color) => HintTextColor = color;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    /// <summary>
    /// Loads HTML without drawing it: the page finishes on the main queue after the current message, and its
    /// content height is 20 dp for each line of text the HTML holds once its tags are dropped.
    /// </summary>
    public class WebView : Android.Views.View
    {
        WebViewClient client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public int ContentHeight { get; private set; }

        public string Text { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        /// <summary>
        /// Takes the URL itself as the page's content and fetches nothing, where Android loads the
        /// page found at that URL.
        /// </summary>
        public void LoadUrl(string url) => Finish(url, url);

        /// <summary>
        /// Ignores the MIME type, encoding and history URL, which Android uses to read and record
        /// the page.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Finish(data ?? "", baseUrl);

        void Finish(string content, string url)
        {
            ContentHeight = 0;
            MainThread.Current.Post(() =>
            {
                var text = Regex.Replace(Regex.Replace(content, @"<(br|/p|/div|/li|/h\d|/tr)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "");
                Text = System.Net.WebUtility.HtmlDecode(text).Trim();
                var lines = 0;
                foreach (var line in Text.Split('\n'))
                    if (line.Trim().Length > 0)
                        lines++;
                ContentHeight = 20 * lines;
                client?.OnPageFinished(this, url);
            });
        }
    }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>The Java object as the managed type it is.</summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : Java.Lang.Object => (T)instance;
    }
}

namespace Google.Android.Material.Badge
{
    public class BadgeDrawable : Drawable
    {
        public int Number { get; set; }
        public int BackgroundColor { get; set; }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>The bottom tab bar of a tabbed page: its badges by tab position.</summary>
    public class BottomNavigationView : global::Android.Views.View
    {
        readonly Dictionary<int, Google.Android.Material.Badge.BadgeDrawable> badges = new Dictionary<int, Google.Android.Material.Badge.BadgeDrawable>();

        public BottomNavigationView(Context context) : base(context) { }

        public Google.Android.Material.Badge.BadgeDrawable GetBadge(int menuItemId) => badges.TryGetValue(menuItemId, out var badge) ? badge : null;

        public Google.Android.Material.Badge.BadgeDrawable GetOrCreateBadge(int menuItemId) =>
            GetBadge(menuItemId) ?? (badges[menuItemId] = new Google.Android.Material.Badge.BadgeDrawable());

        public void RemoveBadge(int menuItemId) => badges.Remove(menuItemId);
    }
}

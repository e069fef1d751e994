// Stands in for Xamarin.Forms.Platform.Android's start-up: Forms.Init, FormsAppCompatActivity and
// ColorExtensions, over the headless platform services (main thread, timers, ticker, named sizes, the
// system resources, opened addresses).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Headless;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HeadlessPlatformServices(MainThread.Current);
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new HeadlessTicker(MainThread.Current));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            HeadlessPlatform.Start(MainThread.Current);
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainThread main;

        public HeadlessPlatformServices(MainThread main) { this.main = main; }

        public bool IsInvokeRequired => !main.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light, whereas the Android platform reads the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => main.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's sizes in dp (Material type scale).</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication());

        /// <summary>Nothing opens here: the phone prints and records the address.</summary>
        public void OpenUriAction(Uri uri) => AndroidSystem.Print("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => main.StartTimer(interval, callback);

        public void QuitApplication() => (Forms.Context as Android.App.Activity)?.FinishAffinity();

        /// <summary>
        /// The size is always zero, whereas the Android platform measures the native view against
        /// the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>The app's isolated storage (the image cache of UriImageSource).</summary>
    class IsolatedStorage : IIsolatedStorageFile
    {
        readonly System.IO.IsolatedStorage.IsolatedStorageFile store;

        public IsolatedStorage(System.IO.IsolatedStorage.IsolatedStorageFile store) { this.store = store; }

        public Task CreateDirectoryAsync(string path)
        {
            store.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(store.OpenFile(path, mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
    }

    /// <summary>A 360 x 640 dp phone at 3x.</summary>
    class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>Signals animations every 16 ms from the main thread while any run; a running animation keeps the app busy.</summary>
    class HeadlessTicker : Ticker
    {
        readonly MainThread main;
        Timer timer;
        int pending;

        public HeadlessTicker(MainThread main) { this.main = main; }

        protected override void EnableTimer()
        {
            if (timer != null)
                return;
            main.BeginOutsideWork();
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pending, 1) == 0)
                    main.Post(() => { pending = 0; SendSignals(); });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            if (timer == null)
                return;
            timer.Dispose();
            timer = null;
            main.EndOutsideWork();
        }
    }

    /// <summary>The device styles Android's platform gives every app.</summary>
    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            [Device.Styles.TitleStyleKey] = LabelStyle(24),
            [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
            [Device.Styles.BodyStyleKey] = LabelStyle(16),
            [Device.Styles.CaptionStyleKey] = LabelStyle(12),
            [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
            [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
        };

        static Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        bool startSent;

        internal Application Application { get; private set; }

        internal bool Paused { get; private set; } = true;

        protected void LoadApplication(Application application)
        {
            Application = application;
            Application.SetCurrentApplication(application);
            HeadlessPlatform.Show(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!startSent)
                Application?.SendStart();
            startSent = true;
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Application?.SendResume();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            Paused = true;
            HeadlessPlatform.Frame();
        }

        protected override void OnStop()
        {
            base.OnStop();
            Application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (!HeadlessPlatform.SendBackButtonPressed(Application))
                base.OnBackPressed();
        }
    }
}

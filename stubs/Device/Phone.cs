// The phone the app runs on: boots the Android app as a new process (new data folder unless kept, fresh
// statics, a new main thread), launches its MainActivity, and drives it with touches and the platform's
// events; the library API the tests use and the stdin commands of Program.cs go through here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Gms.Auth.Api.SignIn;
using Android.Headless;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.PayPal.Android.CardIO.Payment;

namespace Device
{
    public sealed partial class Phone
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan LoadingPatience = TimeSpan.FromSeconds(5);
        static string lastDataFolder;
        readonly MainThread main;

        Phone(MainThread main, string dataFolder)
        {
            this.main = main;
            DataFolder = dataFolder;
        }

        /// <summary>The phone's storage: HOME, where MyDocuments/Store.db lives.</summary>
        public string DataFolder { get; }

        /// <summary>
        /// Points the app at the store (STORE_WEBAPI, STORE_S3, STORE_GEOIP, AWS_ENDPOINT_URL_SNS, FACEBOOK_GRAPH, GOOGLE_OAUTH2, STORE_PAYPAL under its base
        /// URL), gives it a fresh data folder unless the last one is kept, starts it as a new process, launches
        /// MainActivity and waits until the main queue is idle.
        /// </summary>
        public static Phone Boot(string storeBaseUrl, bool keepData = false, Action<string> firstScreen = null)
        {
            var store = storeBaseUrl.TrimEnd('/') + "/";
            Environment.SetEnvironmentVariable("STORE_WEBAPI", store + "api/");
            Environment.SetEnvironmentVariable("STORE_S3", store + "s3/");
            Environment.SetEnvironmentVariable("STORE_GEOIP", store + "geoip/json/");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", store + "sns/");
            // One try of each AWS call: an SNS that does not answer fails at once, not after the SDK's retries.
            Environment.SetEnvironmentVariable("AWS_RETRY_MODE", "standard");
            Environment.SetEnvironmentVariable("AWS_MAX_ATTEMPTS", "1");
            Environment.SetEnvironmentVariable("STORE_PAYPAL", store + "paypal/v1/");
            Environment.SetEnvironmentVariable("FACEBOOK_GRAPH", store + "graph/");
            Environment.SetEnvironmentVariable("GOOGLE_OAUTH2", store + "google/");
            var dataFolder = keepData && lastDataFolder != null ? lastDataFolder : Directory.CreateTempSubdirectory("phone-").FullName;
            lastDataFolder = dataFolder;
            // The app's storage, MyDocuments (HOME/Documents here; .NET answers "" while it is missing).
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);

            HttpWatcher.Start();
            var app = Assembly.Load(typeof(Phone).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "AndroidApp").Value);
            var main = MainThread.Start();
            NewProcess(app);
            AndroidSystem.Boot(app);
            var phone = new Phone(main, dataFolder);
            main.Invoke(() =>
            {
                Acr.UserDialogs.UserDialogs.Instance = phone.dialogs;
                Plugin.Share.CrossShare.Current = new PhoneShare();
                return 0;
            });
            Console.WriteLine($"[phone] booting {AndroidSystem.PackageName} (data in {dataFolder})");
            AndroidSystem.Launch();
            // The first screen (the splash) is gone by the time the app is idle: hand it on as it shows.
            for (var watch = Stopwatch.StartNew(); firstScreen != null && watch.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(5))
                if (main.Invoke(() => HeadlessPlatform.Root(HeadlessPlatform.App) != null))
                {
                    firstScreen(phone.Screen());
                    break;
                }
            phone.WaitIdle(TimeSpan.FromSeconds(60));
            return phone;
        }

        /// <summary>
        /// What a new process would have: the app's statics back to their initial values (types with no
        /// readonly statics are zeroed and their initializers run again), no cached dependency instances,
        /// no message subscribers, no culture set, no card in view and no Google account.
        /// </summary>
        static void NewProcess(Assembly app)
        {
            var skip = new[] { "System", "Microsoft", "netstandard", "mscorlib", "Xamarin", "Android", "Newtonsoft", "SQLite", "AWSSDK" };
            var assemblies = new[] { app }.Concat(app.GetReferencedAssemblies().Where(n => !skip.Any(s => n.Name.StartsWith(s))).Select(Assembly.Load));
            foreach (var assembly in assemblies)
                foreach (var type in assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                {
                    var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral).ToList();
                    if (fields.Count == 0 || fields.Any(f => f.IsInitOnly))
                        continue;
                    foreach (var field in fields)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    if (type.TypeInitializer != null)
                        RunAgain(type.TypeInitializer);
                }
            ((IDictionary)typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            CardIOActivity.CardInView = null;
            SignInHubActivity.AccountOnPhone = null;
        }

        /// <summary>Runs a type initializer that has run already (reflection's Invoke would not run it twice).</summary>
        static void RunAgain(ConstructorInfo initializer)
        {
            var method = new DynamicMethod("RunAgain", null, System.Type.EmptyTypes, initializer.Module, true);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Call, initializer);
            il.Emit(OpCodes.Ret);
            ((Action)method.CreateDelegate(typeof(Action)))();
        }

        /// <summary>Waits until the main queue has been quiet for a moment with no request or service in flight.</summary>
        public bool WaitIdle(TimeSpan? timeout = null)
        {
            // As a user waits for the screen to settle: the app quiet and no loading dialog up (one the app leaves
            // up is given a few seconds).
            var limit = timeout ?? TimeSpan.FromSeconds(30);
            var watch = Stopwatch.StartNew();
            var idle = main.WaitIdle(Quiet, limit);
            while (idle && dialogs.Loading != null && watch.Elapsed < limit && watch.Elapsed < LoadingPatience)
            {
                Thread.Sleep(20);
                idle = main.WaitIdle(Quiet, limit - watch.Elapsed);
            }
            return idle;
        }

        /// <summary>Waits until the screen shows the text and settles; the screen then, else a TimeoutException holding it.</summary>
        public string WaitFor(string text, TimeSpan? timeout = null)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var screen = Screen();
                // Seen: the screen is answered once it has settled, if it still shows the text.
                if (screen.Contains(text) && WaitIdle() && (screen = Screen()).Contains(text))
                    return screen;
                if (watch.Elapsed > (timeout ?? TimeSpan.FromSeconds(30)))
                    throw new TimeoutException($"\"{text}\" not on the screen:\n{screen}");
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>Runs the function on the app's main thread and answers its result.</summary>
        public T Run<T>(Func<T> func) => main.Invoke(func);

        public void Run(Action action) => main.Invoke(() => { action(); return 0; });

        /// <summary>What the phone showed besides screens: dialogs, alerts, opened addresses, notifications, shares, crashes.</summary>
        public IReadOnlyList<string> Log => AndroidSystem.Log;

        public IReadOnlyList<Exception> Crashes => AndroidSystem.Crashes;

        /// <summary>Answers the next alert or action sheet with this button instead of accept / the first button.</summary>
        public void AnswerNextAlert(string button) => Xamarin.Forms.Platform.Android.HeadlessPlatform.AnswerNext(button);

        /// <summary>Google's push service delivers the message (a GCM RECEIVE intent) to the app's receiver.</summary>
        public void Push(string json)
        {
            AndroidSystem.Push(json);
            WaitIdle();
        }

        /// <summary>The notifications in the shade, oldest first.</summary>
        public IReadOnlyList<Android.App.Notification> Notifications => AndroidSystem.Notifications;

        /// <summary>Taps notification n (1 = the oldest in the shade, as `notifications` numbers them).</summary>
        public void TapNotification(int n)
        {
            var notification = Notifications.ElementAtOrDefault(n - 1) ?? throw new InvalidOperationException($"no notification {n}");
            main.Invoke(() => { AndroidSystem.TapNotification(notification); return 0; });
            WaitIdle();
        }

        /// <summary>Holds a card up to the camera: card.io's scan answers with it (type AmEx, JCB, Visa, MasterCard, Discover, DinersClub).</summary>
        public void HoldCard(string number, string type, string cardholderName = null) =>
            CardIOActivity.CardInView = new CreditCard(number, CardType.FromName(type), cardholderName);

        /// <summary>Adds a Google account to the phone: Google sign-in answers with it instead of cancelled.</summary>
        public void SetGoogleAccount(string email, string displayName) => SignInHubActivity.AccountOnPhone = new GoogleSignInAccount(email, displayName);

        /// <summary>Ends the app's process.</summary>
        public void PowerOff() => main.Stop();
    }
}

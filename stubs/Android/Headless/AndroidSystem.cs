// Stands in for the Android system around one app: the manifest, the activity stack and its lifecycle,
// intent services, broadcast delivery to the app's receivers by their intent filters, the notification shade,
// wake locks, and Google's push service (GCM), which answers a REGISTER with a REGISTRATION broadcast
// carrying a registration id and delivers pushed messages as RECEIVE broadcasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Headless
{
    public static class AndroidSystem
    {
        const string GoogleServicesPackage = "com.google.android.gsf";

        static readonly object gate = new object();
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<Notification> shade = new List<Notification>();
        static readonly List<string> log = new List<string>();
        static readonly List<Exception> crashes = new List<Exception>();
        static readonly Dictionary<Type, (IntentService Service, Task Tail)> services = new Dictionary<Type, (IntentService, Task)>();
        static Assembly appAssembly;
        static NotificationManager notificationManager;
        static PowerManager powerManager;
        static int wakeLocksHeld;

        public static string PackageName { get; private set; }

        public static Android.App.Application Application { get; private set; }

        internal static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public static bool NotificationsEnabled { get; set; } = true;

        public static int WakeLocksHeld => wakeLocksHeld;

        public static Activity TopActivity { get { lock (gate) return activities.LastOrDefault(); } }

        public static IReadOnlyList<Notification> Notifications { get { lock (gate) return shade.ToList(); } }

        /// <summary>What the phone showed besides screens: dialogs, alerts, opened addresses, notifications, crashes.</summary>
        public static IReadOnlyList<string> Log { get { lock (gate) return log.ToList(); } }

        public static IReadOnlyList<Exception> Crashes { get { lock (gate) return crashes.ToList(); } }

        /// <summary>
        /// Installs the app as a new process: reads the package from the AndroidManifest.xml the app assembly
        /// embeds, and starts with no activity, notification, service or wake lock.
        /// </summary>
        public static void Boot(Assembly app)
        {
            lock (gate)
            {
                appAssembly = app;
                var manifest = app.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml"));
                using (var stream = manifest == null ? null : app.GetManifestResourceStream(manifest))
                    PackageName = stream == null ? app.GetName().Name.ToLowerInvariant() : (string)XDocument.Load(stream).Root.Attribute("package");
                activities.Clear();
                shade.Clear();
                log.Clear();
                crashes.Clear();
                services.Clear();
                Channels.Clear();
                wakeLocksHeld = 0;
                NotificationsEnabled = true;
                notificationManager = new NotificationManager();
                powerManager = new PowerManager();
                Application = new Android.App.Application();
            }
        }

        /// <summary>Starts the activity the app marks as its launcher, as the home screen does.</summary>
        public static void Launch()
        {
            var launcher = appAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(Application, new Intent(Application, launcher), -1);
        }

        public static void Print(string line)
        {
            lock (gate) log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>
        /// The exception is only recorded and printed, and the app goes on running, whereas Android
        /// kills the process on an uncaught exception.
        /// </summary>
        public static void Crash(Exception e)
        {
            lock (gate) crashes.Add(e);
            Print("[crash] " + e);
        }

        /// <summary>
        /// A new instance is always pushed on the stack, whatever the activity's launch mode or the
        /// intent's flags, which Android honours (for example by reusing a single-top activity that
        /// is already on top).
        /// </summary>
        internal static void StartActivity(Context from, Intent intent, int requestCode) => MainThread.Current.Post(() =>
        {
            var previous = TopActivity;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.caller = from as Activity;
            activity.requestCode = requestCode;
            previous?.PauseIfResumed();
            lock (gate) activities.Add(activity);
            activity.Create(null);
            if (activity.IsFinishing)
                return;
            activity.Start();
            activity.Resume();
            activity.resumed = activity.started = true;
            previous?.StopIfStarted();
        });

        internal static void Finish(Activity activity) => MainThread.Current.Post(() =>
        {
            activity.PauseIfResumed();
            bool wasTop;
            lock (gate)
            {
                wasTop = activities.LastOrDefault() == activity;
                activities.Remove(activity);
            }
            var top = TopActivity;
            if (wasTop && top != null)
            {
                if (!top.started)
                {
                    top.Restart();
                    top.Start();
                    top.started = true;
                }
                if (top == activity.caller && activity.requestCode >= 0)
                    top.ActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
                top.Resume();
                top.resumed = true;
            }
            activity.StopIfStarted();
            activity.Destroy();
            if (top == null)
                Print("[android] no activity left: the app is in the background");
        });

        internal static void FinishAffinity(Activity activity)
        {
            List<Activity> below;
            lock (gate) below = activities.Take(activities.IndexOf(activity) + 1).Reverse().ToList();
            foreach (var a in below)
                a.Finish();
        }

        static void PauseIfResumed(this Activity activity)
        {
            if (!activity.resumed)
                return;
            activity.resumed = false;
            activity.Pause();
        }

        static void StopIfStarted(this Activity activity)
        {
            if (!activity.started)
                return;
            activity.started = false;
            activity.Stop();
        }

        internal static void StartService(Context from, Intent intent)
        {
            if (intent.Package == GoogleServicesPackage)
            {
                MainThread.Current.Post(() => GoogleServices(intent));
                return;
            }
            var main = MainThread.Current;
            main.BeginOutsideWork();
            lock (gate)
            {
                // One instance per service type is created and kept, and it serves every later
                // intent; it is never destroyed, whereas Android's IntentService stops itself once
                // its queue is empty and creates a new instance for the next start.
                if (!services.TryGetValue(intent.Component, out var entry))
                    entry = ((IntentService)Activator.CreateInstance(intent.Component), Task.CompletedTask);
                var service = entry.Service;
                services[intent.Component] = (service, entry.Tail.ContinueWith(_ =>
                {
                    // What the service's async work leaves unhandled ends the app, as on Android: a crash.
                    SynchronizationContext.SetSynchronizationContext(ServiceWork.Instance);
                    try { service.HandleIntent(intent); }
                    catch (Exception e) { Crash(e); }
                    finally { main.EndOutsideWork(); SynchronizationContext.SetSynchronizationContext(null); }
                }, TaskScheduler.Default));
            }
        }

        /// <summary>A service's worker: its continuations run on the pool, and an exception they throw is a crash.</summary>
        sealed class ServiceWork : SynchronizationContext
        {
            public static readonly ServiceWork Instance = new ServiceWork();

            public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception e) { Crash(e); }
                finally { SetSynchronizationContext(null); }
            });
        }

        /// <summary>Delivers the broadcast on the main thread to each of the app's receivers whose filter matches.</summary>
        internal static void SendBroadcast(Intent intent) => MainThread.Current.Post(() =>
        {
            foreach (var type in appAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var match = type.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                    f.Actions.Contains(intent.Action) && intent.Categories.All(c => f.Categories?.Contains(c) == true));
                if (!match)
                    continue;
                Print($"[broadcast] {intent.Action} -> {type.Name}");
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application, intent);
            }
        });

        /// <summary>Google's push service delivering a message sent to this app (GCM's data "message").</summary>
        public static void Push(string message) =>
            SendBroadcast(new Intent("com.google.android.c2dm.intent.RECEIVE").AddCategory(PackageName).PutExtra("message", message));

        static void GoogleServices(Intent intent)
        {
            // Only REGISTER is answered, and any other action gets no reply; Google's push service
            // also answers an UNREGISTER with a REGISTRATION broadcast.
            if (intent.Action != "com.google.android.c2dm.intent.REGISTER")
                return;
            var app = intent.GetParcelableExtra("app") as PendingIntent;
            var registrationId = "gcm-" + Guid.NewGuid().ToString("N");
            Print($"[gcm] registered {app?.CreatorPackage} for sender {intent.GetStringExtra("sender")}: {registrationId}");
            SendBroadcast(new Intent("com.google.android.c2dm.intent.REGISTRATION")
                .AddCategory(app?.CreatorPackage ?? PackageName)
                .PutExtra("registration_id", registrationId));
        }

        /// <summary>
        /// Only the notification and power services exist here, and any other name gives null,
        /// where Android returns a manager for each system service name.
        /// </summary>
        internal static Java.Lang.Object GetSystemService(string name) =>
            name == Context.NotificationService ? notificationManager : name == Context.PowerService ? (Java.Lang.Object)powerManager : null;

        internal static void WakeLockChanged(int delta) => System.Threading.Interlocked.Add(ref wakeLocksHeld, delta);

        internal static void Notify(int id, Notification notification)
        {
            if ((int)Build.VERSION.SdkInt >= 26 && !Channels.ContainsKey(notification.ChannelId ?? ""))
            {
                Print($"[notification] dropped: no channel \"{notification.ChannelId}\"");
                return;
            }
            notification.Id = id;
            lock (gate)
            {
                shade.RemoveAll(n => n.Id == id);
                shade.Add(notification);
            }
            Print($"[notification {id}] {notification}");
        }

        internal static void CancelNotification(int id)
        {
            lock (gate) shade.RemoveAll(n => n.Id == id);
        }

        /// <summary>Taps the notification: sends its content intent and, when it cancels itself, removes it.</summary>
        public static void TapNotification(Notification notification)
        {
            Print($"[notification {notification.Id}] tapped");
            if (notification.AutoCancel)
                CancelNotification(notification.Id);
            try
            {
                notification.ContentIntent?.Send();
            }
            catch (PendingIntent.CanceledException e)
            {
                Print("[notification] " + e.Message);
            }
        }
    }
}

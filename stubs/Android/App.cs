// Stands in for Android.App of Mono.Android: activities, the application, intent services, notifications and
// pending intents; the stand-in system (Headless/AndroidSystem.cs) drives their lifecycles.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Headless;
using Android.OS;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application's context: the Application object, never an Activity.</summary>
        public static Context Context => AndroidSystem.Application;
    }

    public class Activity : ContextWrapper
    {
        internal Activity caller;
        internal bool started, resumed;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed() => Finish();

        internal void Create(Bundle state) => OnCreate(state);
        internal void Start() => OnStart();
        internal void Restart() => OnRestart();
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() => OnDestroy();
        internal void ActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidSystem.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data = null)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidSystem.Finish(this);
        }

        /// <summary>Finishes this activity and those below it in the task.</summary>
        public void FinishAffinity() => AndroidSystem.FinishAffinity(this);
    }

    public class Service : ContextWrapper
    {
    }

    /// <summary>Handles the intents it is started with one at a time, away from the main thread.</summary>
    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);

        internal void HandleIntent(Intent intent) => OnHandleIntent(intent);
    }

    public enum NotificationImportance { Default = 3, High = 4, Max = 5 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public long[] VibrationPattern { get; private set; }
        public bool Lights { get; private set; }
        public bool Vibration { get; private set; }

        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;
        public void EnableLights(bool lights) => Lights = lights;
        public void EnableVibration(bool vibration) => Vibration = vibration;
    }

    /// <summary>A posted notification as the shade shows it.</summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string BigText { get; internal set; }
        public bool HasPicture { get; internal set; }
        public string Ticker { get; internal set; }
        public string Info { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Priority { get; internal set; }
        public long When { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public List<(int Icon, string Title, PendingIntent Intent)> Actions { get; } = new List<(int, string, PendingIntent)>();

        public override string ToString() =>
            $"{Title} | {BigText ?? Text}{(Ticker == null ? "" : " | ticker: " + Ticker)}{(HasPicture ? " | picture" : "")}" +
            (Actions.Count == 0 ? "" : " | actions: " + string.Join(", ", Actions.ConvertAll(a => a.Title)));
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }

        /// <summary>
        /// An existing id is replaced outright here, whereas Android keeps an existing channel's
        /// settings and updates little beyond its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => AndroidSystem.Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification) => AndroidSystem.Notify(id, notification);

        public void Cancel(int id) => AndroidSystem.CancelNotification(id);
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent intent;
        readonly bool activity;
        readonly PendingIntentFlags flags;
        bool used;

        PendingIntent(Context context, Intent intent, bool activity, PendingIntentFlags flags)
        {
            this.context = context;
            this.intent = intent;
            this.activity = activity;
            this.flags = flags;
        }

        /// <summary>The package of the app that made it (Google's push service answers that app).</summary>
        public string CreatorPackage => context.PackageName;

        /// <summary>
        /// requestCode and options are ignored and each call makes a new PendingIntent, unlike
        /// Android, which matches an existing pending intent by its intent and request code and,
        /// with UpdateCurrent, refreshes its extras; here the flags matter only for OneShot in
        /// Send.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags, Bundle options = null) =>
            new PendingIntent(context, intent, true, flags);

        /// <summary>
        /// requestCode is ignored here too, so two broadcasts that differ only in request code are
        /// not told apart as they are on Android.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent, false, flags);

        public void Send()
        {
            if (used)
                throw new CanceledException();
            used = flags.HasFlag(PendingIntentFlags.OneShot);
            if (activity)
                AndroidSystem.StartActivity(context, intent, -1);
            else
                AndroidSystem.SendBroadcast(intent);
        }

        public class CanceledException : Java.Lang.Exception
        {
            public CanceledException() : base("PendingIntent was canceled") { }
        }
    }
}

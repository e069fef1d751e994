// Stands in for Android.Content and Android.OS of Mono.Android: contexts, intents, bundles, broadcast
// receivers, wake locks and the build version, all handed to the stand-in system (Headless/AndroidSystem.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => AndroidSystem.PackageName;

        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(this, intent, -1);

        public virtual void StartService(Intent intent) => AndroidSystem.StartService(this, intent);

        public virtual void SendBroadcast(Intent intent) => AndroidSystem.SendBroadcast(intent);

        public virtual Java.Lang.Object GetSystemService(string name) => AndroidSystem.GetSystemService(name);
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        Bundle extras;

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }

        /// <summary>The class the intent names (Android's component), or null for an implicit intent.</summary>
        public Type Component { get; private set; }

        public string Package { get; private set; }

        public ICollection<string> Categories { get; } = new List<string>();

        public Bundle Extras => extras;

        public Intent SetClass(Context context, Type type) { Component = type; return this; }

        public Intent SetPackage(string packageName) { Package = packageName; return this; }

        /// <summary>
        /// Categories is a list in this stub, so adding the same category twice keeps two entries,
        /// whereas Android's intent keeps each category once.
        /// </summary>
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        Intent Put(string name, object value)
        {
            (extras = extras ?? new Bundle()).Put(name, value);
            return this;
        }

        public bool HasExtra(string name) => extras?.ContainsKey(name) == true;

        public string GetStringExtra(string name) => extras?.GetString(name);

        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.Get(name) is bool b ? b : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => extras?.Get(name) as Java.Lang.Object;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        public Android.App.Result ResultCode { get; private set; }

        /// <summary>
        /// Only the code is kept and data and extras are dropped, unlike Android, which returns
        /// them to the sender of an ordered broadcast.
        /// </summary>
        public void SetResult(Android.App.Result code, string data, Android.OS.Bundle extras) { ResultCode = code; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        internal void Put(string key, object value) => values[key] = value;

        internal object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public string GetString(string key) => Get(key) as string;

        public ICollection<string> KeySet() => values.Keys.ToList();
    }

    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }

        public static PowerManager FromContext(Android.Content.Context context) => (PowerManager)context.GetSystemService(Android.Content.Context.PowerService);

        /// <summary>
        /// levelAndFlags is ignored in this stub, while Android takes the lock's level from it.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        /// <summary>Reference counted, like Android's default wake lock; the system counts the locks held.</summary>
        public class WakeLock : Java.Lang.Object
        {
            readonly string tag;
            int count;

            internal WakeLock(string tag) { this.tag = tag; }

            public bool IsHeld => count > 0;

            public void Acquire()
            {
                lock (this) { count++; }
                AndroidSystem.WakeLockChanged(+1);
            }

            public void Release()
            {
                lock (this)
                {
                    if (count == 0)
                        throw new Java.Lang.Exception("WakeLock under-locked " + tag);
                    count--;
                }
                AndroidSystem.WakeLockChanged(-1);
            }
        }
    }

    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

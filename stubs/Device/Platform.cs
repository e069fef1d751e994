// The phone's own dialogs and share sheet (Android's chooser), plugged into Acr.UserDialogs and Plugin.Share, and its count of
// the app's HTTP requests in flight (so "idle" waits for answers).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Content;
using Android.Headless;
using Plugin.Share.Abstractions;

namespace Device
{
    public sealed partial class Phone
    {
        readonly PhoneDialogs dialogs = new PhoneDialogs();
    }

    /// <summary>Dialogs print to the phone's log; a loading dialog stays on the screen until hidden.</summary>
    sealed class PhoneDialogs : IUserDialogs
    {
        public string Loading { get; private set; }

        public void ShowLoading(string title = null)
        {
            Loading = title ?? "";
            AndroidSystem.Print($"[loading] {title}");
        }

        public void HideLoading()
        {
            if (Loading != null)
                AndroidSystem.Print("[loading done]");
            Loading = null;
        }

        public void ShowSuccess(string message) => AndroidSystem.Print($"[success] {message}");

        public void ShowError(string message) => AndroidSystem.Print($"[error] {message}");

        public void Alert(string message, string title = null) => AndroidSystem.Print($"[dialog] {title}: {message}");
    }

    sealed class PhoneShare : IShare
    {
        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            AndroidSystem.Print($"[share] {options?.ChooserTitle}: {message.Title} | {message.Text} | {message.Url}");
            // Android's chooser comes to the front: the app is paused and stopped until the user leaves it.
            var top = AndroidSystem.TopActivity;
            top?.StartActivity(new Intent(top, typeof(ShareChooser)));
            return Task.FromResult(true);
        }
    }

    /// <summary>Android's share chooser: over the app until the user has picked where to share, which is at once here.</summary>
    sealed class ShareChooser : Android.App.Activity
    {
        protected override void OnResume()
        {
            base.OnResume();
            Finish();
        }
    }

    /// <summary>Counts each HTTP request as outside work of the main thread that was current when it started.</summary>
    sealed class HttpWatcher : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly ConditionalWeakTable<object, MainThread> requests = new ConditionalWeakTable<object, MainThread>();
        static IDisposable subscription;

        public static void Start() => subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatcher());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
            if (request == null)
                return;
            if (e.Key == "System.Net.Http.HttpRequestOut.Start" && MainThread.Current != null)
            {
                requests.AddOrUpdate(request, MainThread.Current);
                MainThread.Current.BeginOutsideWork();
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop" && requests.TryGetValue(request, out var main))
            {
                requests.Remove(request);
                main.EndOutsideWork();
            }
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}

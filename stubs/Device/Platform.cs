// The phone's own dialogs and share sheet (Android's chooser), plugged into Acr.UserDialogs and Plugin.Share, and its count of
// the app's HTTP requests in flight (so "idle" waits for answers).
using System;
using System.Diagnostics.Tracing;
using System.Threading;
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

    /// <summary>
    /// Counts each HTTP request as outside work of the main thread that was current when it started, until HttpClient
    /// hands its answer (read to the end) back to the awaiting code: System.Net.Http's RequestStart and RequestStop come
    /// on the request's own async flow, which keeps that main thread.
    /// </summary>
    sealed class HttpWatcher : EventListener
    {
        static readonly AsyncLocal<MainThread> startedOn = new AsyncLocal<MainThread>();
        static HttpWatcher watcher;

        public static void Start() => watcher ??= new HttpWatcher();

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart" && MainThread.Current != null)
            {
                startedOn.Value = MainThread.Current;
                MainThread.Current.BeginOutsideWork();
            }
            else if (e.EventName == "RequestStop")
                startedOn.Value?.EndOutsideWork();
        }
    }
}

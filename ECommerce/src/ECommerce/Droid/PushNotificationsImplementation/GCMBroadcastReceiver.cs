/*
 * Receives Google Cloud Messaging broadcasts for registration results, incoming messages and retry
 * requests, each limited to the category its filter names, and passes every one to
 * GCMIntentService before reporting an OK result.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace ECommerce.Droid.PushNotificationsImplementation
{
    /// <summary>
    /// Broadcasts reach this receiver only from senders that hold this permission.
    /// </summary>
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "ni.com.online.demostoronlinenicaragua" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "ni.com.online.demostoronlinenicaragua" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "ni.com.online.demostoronlinenicaragua" })]
    public class GCMBroadcastReceiver : BroadcastReceiver
    {
        private const string TAG = "PushHandlerBroadcastReceiver";

        public override void OnReceive(Context context, Intent intent)
        {
            GCMIntentService.RunIntentInService(context, intent);
            SetResult(Result.Ok, null, null);
        }
    }
}

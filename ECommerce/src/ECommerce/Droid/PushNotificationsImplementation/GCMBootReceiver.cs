/*
 * On device boot, passes the boot intent to GCMIntentService.RunIntentInService, then reports an
 * OK result to the broadcast.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace ECommerce.Droid.PushNotificationsImplementation
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class GCMBootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            GCMIntentService.RunIntentInService(context, intent);
            SetResult(Result.Ok, null, null);
        }
    }
}

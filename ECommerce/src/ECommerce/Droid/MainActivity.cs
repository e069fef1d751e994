using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.OS;
using Android.Runtime;
using ECommerce.Droid.Implementation;
using ECommerce.Droid.Services;
using ECommerce.IServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.PayPal.Android.CardIO.Payment;

namespace ECommerce.Droid
{
    [Activity(Label = "ECommerce", Icon = "@drawable/icon", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>The request code CardService starts card.io with.</summary>
        public const int CardScanRequest = 101;
        public const int GoogleSignInRequest = 9001;
        const string GcmSenderId = "YOUR_GCM_SENDER_ID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (OpenInRunningApp())
                return;
            Forms.Init(this, savedInstanceState);
            // CardService carries no Dependency attribute.
            DependencyService.Register<CardService>();
            RegisterForPushNotifications();
            // A tapped notification (NotificationsActivity) starts the app with its CommandId and Value.
            LoadApplication(new App(Intent.GetStringExtra("CommandId") ?? "", Intent.GetStringExtra("Value") ?? ""));
        }

        /// <summary>
        /// The launcher always starts the app; NotificationsActivity shows its page in an app still open instead.
        /// </summary>
        protected virtual bool OpenInRunningApp() => false;

        /// <summary>
        /// Asks Google's push service for a registration id; it comes back as a REGISTRATION broadcast to
        /// GCMBroadcastReceiver, and GCMIntentService turns it into the SNS endpoint (AppSettings.SNSToken).
        /// </summary>
        void RegisterForPushNotifications()
        {
            var register = new Intent("com.google.android.c2dm.intent.REGISTER");
            register.SetPackage("com.google.android.gsf");
            register.PutExtra("app", PendingIntent.GetBroadcast(this, 0, new Intent(), 0));
            register.PutExtra("sender", GcmSenderId);
            StartService(register);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == CardScanRequest)
            {
                // A cancelled scan leaves no card, so the page keeps what its fields hold.
                InfoShareHelper.Instance = InfoShareHelper.Instance ?? new InfoShareHelper();
                InfoShareHelper.Instance.CardInfo = data?.GetParcelableExtra(CardIOActivity.ExtraScanResult)?.JavaCast<CreditCard>();
            }
            else if (requestCode == GoogleSignInRequest)
            {
                ((GoogleManager)DependencyService.Get<IGoogleManager>()).OnAuthCompleted(Auth.GoogleSignInApi.GetSignInResultFromIntent(data));
            }
        }
    }
}

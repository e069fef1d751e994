using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ECommerce.Droid
{
    /// <summary>
    /// Opened by a tapped push notification with the extras CommandId (the notification type) and Value.
    /// An app whose activity is still open shows the page they name inside its detail; otherwise the app starts
    /// with them.
    /// </summary>
    [Activity(Label = "ECommerce")]
    public class NotificationsActivity : FormsAppCompatActivity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var commandId = Intent.GetStringExtra("CommandId");
            var value = Intent.GetStringExtra("Value");
            var detail = (Xamarin.Forms.Application.Current?.MainPage as MasterDetailPage)?.Detail as NavigationPage;
            if (detail != null && !((Activity)Forms.Context).IsFinishing)
            {
                Finish();
                await Renberen.Function.LoadNavigationOfNotify(commandId, value, detail);
            }
            else
            {
                Forms.Init(this, savedInstanceState);
                LoadApplication(new App(commandId, value));
            }
        }
    }
}

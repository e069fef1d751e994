using Android.App;
using Xamarin.Forms;

namespace ECommerce.Droid
{
    /// <summary>
    /// Opened by a tapped push notification with the extras CommandId (the notification type) and Value.
    /// An app whose activity is still open shows the page they name inside its detail; otherwise the app starts
    /// with them, as MainActivity starts it.
    /// </summary>
    [Activity(Label = "ECommerce")]
    public class NotificationsActivity : MainActivity
    {
        protected override bool OpenInRunningApp()
        {
            var detail = (Xamarin.Forms.Application.Current?.MainPage as MasterDetailPage)?.Detail as NavigationPage;
            if (detail == null || ((Activity)Forms.Context).IsFinishing)
                return false;
            Finish();
            ShowInDetail(detail);
            return true;
        }

        async void ShowInDetail(NavigationPage detail)
        {
            await Renberen.Function.LoadNavigationOfNotify(Intent.GetStringExtra("CommandId"), Intent.GetStringExtra("Value"), detail);
        }
    }
}

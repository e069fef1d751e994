using System.Linq;
using ECommerce.Droid.Implementation;
using ECommerce.IServices;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(MakeBadge))]
namespace ECommerce.Droid.Implementation
{
    /// <summary>
    /// Badges on the bottom tab bar of the tabbed page the app shows (in the detail's navigation stack).
    /// </summary>
    public class MakeBadge : IMakeBadge
    {
        public void makeBagde(int count, int positionTab, Color BackColor)
        {
            var badge = TabBar()?.GetOrCreateBadge(positionTab);
            if (badge != null)
            {
                badge.Number = count;
                badge.BackgroundColor = BackColor.ToAndroid();
            }
        }

        public void removeBagde(int tabPosition)
        {
            TabBar()?.RemoveBadge(tabPosition);
        }

        static BottomNavigationView TabBar()
        {
            var page = Application.Current?.MainPage;
            while (page != null && !(page is TabbedPage))
                page = page is FlyoutPage flyout ? flyout.Detail : (page as NavigationPage)?.Navigation.NavigationStack.OfType<TabbedPage>().LastOrDefault();
            return Platform.GetRenderer(page)?.View as BottomNavigationView;
        }
    }
}

using System.Linq;
using ECommerce.Droid.Implementation;
using ECommerce.IServices;
using ECommerce.View.HomeTabbed;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(MakeBadge))]
namespace ECommerce.Droid.Implementation
{
    /// <summary>
    /// Badges on the bottom tab bar of the home tabs (the last in the detail's navigation stack; the product pages' tabs have no cart).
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
            while (page != null && !(page is HomeTabbedPage))
                page = page is FlyoutPage flyout ? flyout.Detail : (page as NavigationPage)?.Navigation.NavigationStack.OfType<HomeTabbedPage>().LastOrDefault();
            return Platform.GetRenderer(page)?.View as BottomNavigationView;
        }
    }
}

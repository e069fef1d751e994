/*
 * Builds a bottom tab bar with four navigation tabs for home, offers, cart and wish list, each
 * wrapping a page given a localized title and an icon file. The constructor opens the tab at the
 * requested index. After that, each tab switch refreshes the cart badge and calls the selectedPage
 * delegate of the page shown on the new tab.
 */
using System;
using ECommerce.CustomControl.XTabbedPage;
using Renberen;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.HomeTabbed
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class HomeTabbedPage : ECommerce.CustomControl.XTabbedPage.XBottomTabbedPage
	{
		public int selectedIndex;

		public HomeTabbedPage (int selectedItem = 0)
		{
			Renberen.Function.setLanguajes ();
			// Each tab follows the same pattern: wrap the page, set white bar text, then give the
			// bar and the tab one color, alternating between two colors across the four tabs.
			var itemHome = new ECommerce.CustomControl.XTabbedPage.XNavigationPage(new global::ECommerce.View.Home.HomePage(AppResources.Extensions.Resources.GetString("home"), "", "home.png")){ BarTextColor = Color.White};
			itemHome.BarBackgroundColor = Color.FromHex("#773CAC");
			itemHome.SetTabColor(Color.FromHex("#773CAC"));
			Children.Add(itemHome);
			var itemOffers = new ECommerce.CustomControl.XTabbedPage.XNavigationPage(new global::ECommerce.View.Offers.OffersPage(AppResources.Extensions.Resources.GetString("offers"), "", "offers.png")){ BarTextColor = Color.White};
			itemOffers.BarBackgroundColor = Color.FromHex("#F4A7DC");
			itemOffers.SetTabColor(Color.FromHex("#F4A7DC"));
			Children.Add(itemOffers);
			var itemCart = new ECommerce.CustomControl.XTabbedPage.XNavigationPage(new global::ECommerce.View.ShoppingCart.ShoppingCartPage(AppResources.Extensions.Resources.GetString("cart"), "", "shoppingcart.png")){ BarTextColor = Color.White};
			itemCart.BarBackgroundColor = Color.FromHex("#773CAC");
			itemCart.SetTabColor(Color.FromHex("#773CAC"));
			Children.Add(itemCart);
			var itemWishList = new ECommerce.CustomControl.XTabbedPage.XNavigationPage(new global::ECommerce.View.WishList.WishListPage(AppResources.Extensions.Resources.GetString("wishList"), "", "wishlist.png")){ BarTextColor = Color.White};
			itemWishList.BarBackgroundColor = Color.FromHex("#F4A7DC");
			itemWishList.SetTabColor(Color.FromHex("#F4A7DC"));
			Children.Add(itemWishList);
			NavigationPage.SetHasNavigationBar(this, false);
			SelectedIndexPosition = selectedItem;
			// selectedItem must be 0 to 3, since Children holds four tabs, and any other value
			// makes this indexer throw. The handler is attached on the next line, after this
			// assignment, so the initial selection does not run changePage.
			CurrentPage = Children[selectedItem];
			CurrentPageChanged += changePage;
			BarBackgroundColor = Color.FromHex("#FFFFF");
			BarTextColor = Color.FromHex("#FFFFF");
		}
		private void changePage(object sender, EventArgs e)
		{
			var page = CurrentPage as ECommerce.CustomControl.XTabbedPage.XNavigationPage;
			GeneralViews.SetBadgeQuantityItemCart();
			// Only the page on top of the tab's navigation stack is checked, so if another page
			// has been pushed over the tab's root page, no delegate is called.
			if(page.CurrentPage is ECommerce.View.Home.HomePage)
			{
				(page.CurrentPage as ECommerce.View.Home.HomePage).selectedPage?.Invoke();
			}
			else if(page.CurrentPage is ECommerce.View.Offers.OffersPage)
			{
				(page.CurrentPage as ECommerce.View.Offers.OffersPage).selectedPage?.Invoke();
			}
			else if(page.CurrentPage is ECommerce.View.ShoppingCart.ShoppingCartPage)
			{
				(page.CurrentPage as ECommerce.View.ShoppingCart.ShoppingCartPage).selectedPage?.Invoke();
			}
			else if(page.CurrentPage is ECommerce.View.WishList.WishListPage)
			{
				(page.CurrentPage as ECommerce.View.WishList.WishListPage).selectedPage?.Invoke();
			}
		}
	}
}

/*
 * Builds the logged-out account screen as a bottom tab page with a login tab and a sign-in tab.
 * Each tab is wrapped in its own navigation page with its own tab color. The constructor first
 * clears any stored user token and calls setLanguajes, and only then looks up the tab titles.
 */
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.Extensions;
using ECommerce.View.Login;
using ECommerce.View.Sigin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class AccountTabbed : XBottomTabbedPage
	{
		public AccountTabbed()
		{
			// Only the token is blanked. The User object itself stays.
			if(!string.IsNullOrEmpty(Renberen.Entidades.AppSettings.User?.Token))
			{
				Renberen.Entidades.AppSettings.User.Token = string.Empty;
			}
			// Runs before the GetResource calls that give the tab titles.
			Renberen.Function.setLanguajes();
			var login = new XNavigationPage(new LoginPage(StringExtension.GetResource("login"),"", "login.png"))
			{
				BarTextColor = Color.FromHex("#773CAC"),
			};
			login.SetTabColor(Color.FromHex("#39ba6a"));
			Children.Add(login);

			var signin = new XNavigationPage(new SignInPage(StringExtension.GetResource("signIn"), "", "register.png"))
			{
				BarTextColor = Color.FromHex("#773CAC"),
			};
			signin.SetTabColor(Color.FromHex("#c4133c"));
			Children.Add(signin);


			// Hides the outer navigation bar, since each tab has its own.
			NavigationPage.SetHasNavigationBar(this, false);
			this.BarBackgroundColor = Color.FromHex("#ededed");
			this.BarTextColor = Color.FromHex("#000000");
		}




	}
}

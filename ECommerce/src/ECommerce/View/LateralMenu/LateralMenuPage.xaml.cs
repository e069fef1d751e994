/*
 * Builds the app's side drawer menu: a header with the business name and signed-in email, a list
 * of navigation options, and a tappable footer image. OnAppearing rebuilds all three views each
 * time the page is shown, so the menu reflects the current sign-in state and online-payment
 * setting. addSLListOptions builds the option list as tuples (icon file, label, ItemTypes), and
 * dataTemplate_Function renders each tuple as a row. When a row is selected,
 * lv_options_ItemSelected closes the drawer and navigates according to the tuple's ItemTypes
 * value, which requires this page to be the master of a MasterDetailPage whose Detail is a
 * NavigationPage.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ECommerce.Extensions;
using Renberen.Api;
using Renberen.Entidades;
using ECommerce.View.LateralMenu;
using Renberen.Storage;
using Renberen;
using ECommerce.View.Products;
using AppResources.Extensions;
using ECommerce.View.Orden;
using ECommerce.View.Catalog;
using ECommerce.View.Settings;
using ECommerce.View.HomeTabbed;
using ECommerce.IServices;
using ECommerce.View.OnlinePayment;
using ECommerce.View.Home;
using ECommerce.View.Account;
using ECommerce.View.ContactUs;

namespace ECommerce.View.LateralMenu
{
    /// <summary>
    /// The class allows to render a LateralMenuPage view
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    public partial class LateralMenuPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LateralMenuPage" /> class.
        /// </summary>
        public LateralMenuPage() { InitializeComponent(); }

        /// <summary>
        /// Invoked whenever the <see cref="T:Xamarin.Forms.ContentPage" /> becomes visible. 
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            Image image = new Image
            {
                BackgroundColor = Color.FromHex("#fafafa"),
                Source = EmbeddedImage.getImageSource("poweredByTorlafen.png"),
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(10),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            // Tapping the footer image opens a fixed web address through Function.OpenApp.
            tapGestureRecognizer.Tapped += (senderr, e) => { Function.OpenApp("https://vendor.example/Contact/Contact"); };
            image.GestureRecognizers.Add(tapGestureRecognizer);

            // OnAppearing runs every time the drawer page is shown, so the old children are
            // cleared first; otherwise each showing would stack another header, list and footer
            // onto the container.
            grid_Main.Children.Clear();

            Xamarin.Forms.View slInfoUser = addSLInfoUser();

            // addSLListOptions returns its ListView typed as View, so the cast gives back the
            // ListView it built.
            ListView listView = addSLListOptions() as ListView;

            // The header, option list and footer image are added in this order after each rebuild.
            grid_Main.Children.Add(slInfoUser);
            grid_Main.Children.Add(listView);
            grid_Main.Children.Add(image);
        }

        /// <summary>
        /// The list of the Options of the LateralMenu Page.
        /// </summary>
        public enum ItemTypes
        {
            /// <summary>
            /// The home
            /// </summary>
            HOME = 0,

            /// <summary>
            /// The catalog
            /// </summary>
            CATALOG = 1,

            /// <summary>
            /// The MyORDERS
            /// </summary>
            MYORDERS = 2,

            /// <summary>
            /// The numeric values only identify an option; the order the rows appear in is set by
            /// addSLListOptions, not by these numbers.
            /// </summary>
            MOSTVIEWEDPRODUCTS = 3,

            /// <summary>
            /// The My ACCOUNT
            /// </summary>
            MYACCOUNT = 4,

            /// <summary>
            /// The LOGIN
            /// </summary>
            LOGIN = 5,

            /// <summary>
            /// The ONLINE PAYMENT
            /// </summary>
            ONLINEPAYMENT = 6,

            SETTINGS = 7,

            /// <summary>
            /// The CONTACT US
            /// </summary>
            CONTACTUS = 8,

            POLICES = 9
        }

        /// <summary>
        /// Handles a selection in the option list. The drawer is closed before anything else, then
        /// the choice is turned into a page pushed onto the Detail NavigationPage, a login prompt,
        /// or a sign-out.
        /// </summary>
        private async void lv_options_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Each row is bound to a Tuple whose Item1 is the icon file, Item2 the label and Item3
            // the option type; anything else becomes null here.
            var selectedItem = e.SelectedItem as Tuple<string, string, ItemTypes>;

            DatabaseManager databaseManager = new DatabaseManager();

            (Parent as MasterDetailPage).IsPresented = false;

            // Clearing SelectedItem below raises ItemSelected again with a null item; this check
            // ends that second call, after the drawer has already been closed.
            if (selectedItem == null)
            {
                return;
            }

            (sender as ListView).SelectedItem = null;

            ((Parent as MasterDetailPage).Detail as NavigationPage).BarTextColor = Function.OnPlatform(Color.White, Color.FromHex("#773CAC"));

            // For example, with an authenticated user, choosing the row built with
            // ItemTypes.MYORDERS pushes OrdenPage; with an anonymous user it shows the login
            // prompt instead.
            switch (selectedItem.Item3)
            {
                case ItemTypes.HOME:
                    // Before the tabbed home page is pushed, the badge service is called with the
                    // value 2, and the page is created with 0.
                    DependencyService.Get<IMakeBadge>().removeBagde(2);
                    await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new HomeTabbedPage(0));
                    break;
                case ItemTypes.CATALOG:
                    await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new CatalogPage());
                    break;
                case ItemTypes.MYORDERS:
                    // Orders require a signed-in user. Otherwise a confirm dialog asks whether to
                    // sign in, and the account page is shown modally only on confirmation.
                    if (AppSettings.User.IsAuthenticated)
                    {
                        await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new OrdenPage());
                    }
                    else
                    {
                        bool IsConfirmed = await DisplayAlert(AppResources.Extensions.Resources.GetString("login"),
                                                              $"{AppResources.Extensions.Resources.GetString("needLoginGoTo")} '{AppResources.Extensions.Resources.GetString("myOrders")}'",
                                              AppResources.Extensions.Resources.GetString("login"), AppResources.Extensions.Resources.GetString("cancel"));
                        // IsPopModal is set whether or not the user confirms, before the modal
                        // page is pushed.
                        AppSettings.IsPopModal = true;
                        if (IsConfirmed)
                        {
                            await Navigation.PushModalAsync(new AccountTabbed());
                        }
                    }
                    break;
                case ItemTypes.MOSTVIEWEDPRODUCTS:
                    // The most viewed products are fetched and awaited before the page is created,
                    // so the push waits for the API call to finish.
                    ProductsApi productsApi = new ProductsApi();

                    var p = new ProductsPage(await productsApi.getMostViewedProducts());
                    p.Title = AppResources.Extensions.Resources.GetString("mostViewedProducts");

                    NavigationPage nav = (Parent as MasterDetailPage).Detail as NavigationPage;

                    // The products page receives the Detail NavigationPage as Nav, and the same
                    // instance is used for the push.
                    p.Nav = nav;
                    await nav.PushAsync(p);

                    break;
                case ItemTypes.MYACCOUNT:
                    // This follows the same sign-in gate as MYORDERS, with the myAccount label in
                    // the prompt text.
                    if (AppSettings.User.IsAuthenticated)
                    {
                        await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new AccountPage());
                    }
                    else
                    {
                        bool IsConfirmed = await DisplayAlert(AppResources.Extensions.Resources.GetString("login"),
                                                              $"{AppResources.Extensions.Resources.GetString("needLoginGoTo")} '{AppResources.Extensions.Resources.GetString("myAccount")}'",
                                              AppResources.Extensions.Resources.GetString("login"), AppResources.Extensions.Resources.GetString("cancel"));
                        AppSettings.IsPopModal = true;
                        if (IsConfirmed)
                        {
                            await Navigation.PushModalAsync(new AccountTabbed());
                        }
                    }
                    break;
                case ItemTypes.ONLINEPAYMENT:
                    await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new OnlinePaymentPage());
                    break;
                case ItemTypes.SETTINGS:
                    await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new SettingsPage());
                    break;
                case ItemTypes.CONTACTUS:
                    await ((Parent as MasterDetailPage).Detail as NavigationPage).PushAsync(new ContactUsPage { Title = AppResources.Extensions.Resources.GetString("contactUs") });
                    break;
                // The last row's label switches between log off and login, so this option both
                // signs out and signs in depending on the current state.
                case ItemTypes.LOGIN:
                    // The home page's static timer is stopped, if one exists, before either branch
                    // runs.
                    HomePage.timer?.Stop();
                    if (AppSettings.User.IsAuthenticated)
                    {
                        // Signing out destroys the stored session, sets the user id to the literal
                        // "ANONIMO", and saves the notification token under that id.
                        databaseManager.destroySession();
                        AppSettings.User.Id = "ANONIMO";

                        UserNotification.SaveNotificationToken();

                        // The account page becomes the application's MainPage rather than a modal,
                        // which replaces the whole drawer and navigation stack; that is why
                        // IsPopModal is false here.
                        AppSettings.IsPopModal = false;
                        Application.Current.MainPage = new AccountTabbed();
                    }
                    else
                    {
                        // When no user is signed in, login is requested through
                        // Function.RequestLogin with this page's Navigation and false.
                        Function.RequestLogin(this.Navigation, false);
                    }
                    break;
                // Selecting this option only closes the drawer; no navigation follows.
                case ItemTypes.POLICES:
                    break;
            }
        }

        /// <summary>
        /// Builds the black header. The business name is always shown, and the email line appears
        /// only for an authenticated user.
        /// </summary>
        private Xamarin.Forms.View addSLInfoUser()
        {
            StackLayout slMain = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(3),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#000000"),
                Orientation = StackOrientation.Vertical,
                Margin = (Device.RuntimePlatform == Device.iOS) ? new Thickness(0, 18, 0, 0) : 0
            };

            StackLayout slInfoUser = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(3, 0),
            };

            Label lblRestaurant = new Label()
            {
                Text = AppSettings.Business.BusinessName,
                FontSize = 13,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };

            Label lblUserName = new Label()
            {
                Text = (AppSettings.User.IsAuthenticated) ? AppSettings.User?.Email ?? string.Empty : string.Empty,
                FontSize = 13,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 5)
            };

            slInfoUser.Children.Add(lblRestaurant);
            slInfoUser.Children.Add(lblUserName);

            slMain.Children.Add(slInfoUser);
            return slMain;
        }

        /// <summary>
        /// Builds the option list. Its rows depend on state: Home, Catalog, Most viewed, Settings,
        /// Contact us, Policies and the login/log off row are always present. My account and My
        /// orders appear only for a signed-in user, and Online payment only when enabled. For
        /// example, an anonymous user with online payment disabled gets 7 rows, and a signed-in
        /// user with it enabled gets 10.
        /// </summary>
        private Xamarin.Forms.View addSLListOptions()
        {
            ListView listView = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex("#fafafa"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            List<Tuple<string, string, ItemTypes>> items = new List<Tuple<string, string, ItemTypes>>();
            // The last row's label defaults to log off and is replaced with login below when no
            // user is signed in.
            string lblLogOut = AppResources.Extensions.Resources.GetString("logOff");

            items.Add(new Tuple<string, string, ItemTypes>("Bar_Home.png", StringExtension.GetResource("home"), ItemTypes.HOME));

            if (AppSettings.User.IsAuthenticated)
            {
                items.Add(new Tuple<string, string, ItemTypes>("Bar_MyAccount.png", StringExtension.GetResource("myAccount"), ItemTypes.MYACCOUNT));
            }
            else
            {
                lblLogOut = StringExtension.GetResource("login");
            }

            items.Add(new Tuple<string, string, ItemTypes>("Bar_Catalogs.png", StringExtension.GetResource("catalog"), ItemTypes.CATALOG));
            items.Add(new Tuple<string, string, ItemTypes>("Bar_MostViewed.png", StringExtension.GetResource("mostViewedProducts"), ItemTypes.MOSTVIEWEDPRODUCTS));
            if (AppSettings.User.IsAuthenticated)
            {
                items.Add(new Tuple<string, string, ItemTypes>("Bar_Order.png", StringExtension.GetResource("myOrders"), ItemTypes.MYORDERS));
            }
            if (AppSettings.EnableOnlinePayment)
            {
                items.Add(new Tuple<string, string, ItemTypes>("Bar_OnlinePayment.png", StringExtension.GetResource("onlinePayment"), ItemTypes.ONLINEPAYMENT));
            }

            items.Add(new Tuple<string, string, ItemTypes>("Bar_Settings.png", StringExtension.GetResource("settings"), ItemTypes.SETTINGS));
            items.Add(new Tuple<string, string, ItemTypes>("Bar_ContactUs.png", StringExtension.GetResource("contactUs"), ItemTypes.CONTACTUS));
            items.Add(new Tuple<string, string, ItemTypes>("polices.png", StringExtension.GetResource("policies"), ItemTypes.POLICES));
            items.Add(new Tuple<string, string, ItemTypes>("Bar_Logoff.png", lblLogOut, ItemTypes.LOGIN));

            // DataTemplate calls dataTemplate_Function once for each row that needs a cell.
            DataTemplate dataTemplate = new DataTemplate(dataTemplate_Function);

            listView.ItemTemplate = dataTemplate;
            // A new ListView is built on each appearance, so the handler is attached once for each
            // list instance.
            listView.ItemSelected += lv_options_ItemSelected;
            listView.ItemsSource = items;
            return listView;
        }

        /// <summary>
        /// Creates one row cell: an icon 25 units wide and a grey label, laid out side by side. The
        /// bindings use the tuple property names, so Item1 must remain the image source and Item2
        /// the text.
        /// </summary>
        private object dataTemplate_Function()
        {
            StackLayout slMain = new StackLayout { Orientation = StackOrientation.Horizontal };
            Image image = new Image();
            image.SetBinding(Image.SourceProperty, "Item1");
            image.HorizontalOptions = LayoutOptions.Start;
            image.VerticalOptions = LayoutOptions.Center;
            image.WidthRequest = 25;

            Label label = new Label();
            label.SetBinding(Label.TextProperty, "Item2");
            label.HorizontalOptions = LayoutOptions.Start;
            label.Margin = new Thickness(10, 0, 0, 0);
            label.VerticalOptions = LayoutOptions.Center;
            label.TextColor = Color.FromHex("#8e8e8e");

            slMain.Padding = new Thickness(20, 15);
            slMain.Children.Add(image);
            slMain.Children.Add(label);

            return new ViewCell { View = slMain };
        }
    }
}

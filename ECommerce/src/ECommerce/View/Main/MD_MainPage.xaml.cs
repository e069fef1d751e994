/*
 * Builds the main master-detail shell, with a lateral menu page as master and a navigation page
 * wrapping the home tabbed page (tab index 0) as detail. CreateAsync builds the page, stores the
 * notification and value in static properties, then awaits InitializeAsync, which hands them and
 * the detail navigation page to LoadNavigationOfNotify before returning the page.
 */
using ECommerce.View.HomeTabbed;
using ECommerce.View.LateralMenu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System;
using Renberen.Api;
using Renberen;

namespace ECommerce.View.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailMainPage : MasterDetailPage
    {
        private ProductsApi productApi = new ProductsApi();
        private static string Notification { get; set; }
        private static string Value { get; set; }

        public MasterDetailMainPage(string notification = "", string value = "")
        {
            InitializeComponent();
            this.Master = new LateralMenuPage();
            this.Detail = new NavigationPage(new HomeTabbedPage(0));
        }

        private async Task<MasterDetailMainPage> InitializeAsync()
        {
            // The cast works because the constructor always sets Detail to a NavigationPage.
            await Renberen.Function.LoadNavigationOfNotify(Notification, Value, this.Detail as NavigationPage);
            return this;
        }

        public static Task<MasterDetailMainPage> CreateAsync(string notification = "", string value = "")
        {
            var ret = new MasterDetailMainPage();
            // These must be set before InitializeAsync is called, because it reads the static
            // properties as soon as it is called.
            MasterDetailMainPage.Notification = notification;
            MasterDetailMainPage.Value = value;
            return ret.InitializeAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}

using System;
using ECommerce.View.Checkout.PaypalPayment;
using ECommerce.View.Checkout.ShippingOrder;
using ECommerce.View.Checkout.ShippingPayment;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.MethodPayment
{
    /// <summary>
    /// Chooses how the cart's order is paid, between the cart and the checkout pages: sent to be
    /// paid on delivery, by card, or with PayPal.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MethodPaymentPage : ContentPage
    {
        public MethodPaymentPage()
        {
            InitializeComponent();
            // Card and PayPal are offered only where the store's settings enable them (PayPal is
            // initialised at start-up only then).
            btn_PayByCard.IsVisible = AppSettings.EnableOnlinePayment;
            btn_PayWithPaypal.IsVisible = AppSettings.EnablePaypalPayment;
        }

        private void btn_SendOrder_Clicked(object sender, EventArgs e)
        {
            openCheckout(new ShippingOrderPage());
        }

        private void btn_PayByCard_Clicked(object sender, EventArgs e)
        {
            openCheckout(new ShippingPaymentPage());
        }

        private void btn_PayWithPaypal_Clicked(object sender, EventArgs e)
        {
            openCheckout(new PaypalPaymentPage());
        }

        /// <summary>
        /// The checkout page takes this page's place, so when it pops (order placed, or backing
        /// out) the user is back on the cart, which reloads the order.
        /// </summary>
        private async void openCheckout(Page checkout)
        {
            await Navigation.PushAsync(checkout);
            Navigation.RemovePage(this);
        }
    }
}

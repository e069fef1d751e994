using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECommerce.Behaviors;
using ECommerce.View.Checkout;
using ECommerce.View.MethodPayment;
using Newtonsoft.Json;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.ShoppingCart
{
    /// <summary>
    /// The open order of the cart: its lines with their quantities, coupons and totals, and the
    /// way to checkout. It is the cart tab of the home tabs, and is also pushed from the product
    /// pages' toolbar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingCartPage : ContentPage
    {
        public SelectedPage selectedPage;
        /// <summary>
        /// Where checkout opens; null for the cart tab, which uses the NavigationPage above the
        /// home tabs.
        /// </summary>
        NavigationPage nav;
        CheckoutFunctions checkoutFunctions;
        OrderVM order;

        public ShoppingCartPage(string title, string image, string icon)
        {
            InitializeComponent();
            Title = title;
            Icon = icon;
            ImageCity.Source = image;
            selectedPage = selectedPageEvent;
            checkoutFunctions = new CheckoutFunctions(this);
        }

        public ShoppingCartPage(string title, string image, string icon, NavigationPage nav) : this(title, image, icon)
        {
            this.nav = nav;
        }

        /// <summary>
        /// Reloads on every appearance: the cart changes on other pages, after log-in and after
        /// checkout.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await loadCart();
        }

        private void selectedPageEvent()
        {
        }

        private async Task loadCart()
        {
            List<OrderDetailVM> details = null;
            Function.showLoading(true, "loading");
            order = await Cart.getOrderHeader();
            if (!string.IsNullOrEmpty(order?.OrderId))
            {
                details = await Cart.GetOrderDetail(order.OrderId);
            }
            Function.showLoading(false);
            if (details != null && details.Count > 0)
            {
                sl_Empty.IsVisible = false;
                sl_ContentCart.IsVisible = true;
                checkoutFunctions.populateproduct(details, product_Content);
                addLineButtons();
                showTotals(details);
            }
            else
            {
                product_Content.Children.Clear();
                sl_ContentCart.IsVisible = false;
                sl_Empty.IsVisible = true;
                GeneralViews.EmptyCart(sl_Empty);
            }
            await GeneralViews.SetBadgeQuantityItemCart();
        }

        /// <summary>
        /// populateproduct draws each line as a Frame whose content is bound to the line's
        /// OrderDetailVM and starts with an empty header row: the line's buttons go there and
        /// read the line from that context. Gift cards are one per line and can only be removed.
        /// </summary>
        private void addLineButtons()
        {
            foreach (Frame frame in product_Content.Children)
            {
                var content_shop = frame.Content as StackLayout;
                var header = content_shop.Children[0] as StackLayout;
                var detail = content_shop.BindingContext as OrderDetailVM;
                if (!detail.IsGiftCard)
                {
                    header.Children.Add(lineButton("-", btn_Less_Clicked, detail.Quantity > 1));
                    header.Children.Add(lineButton("+", btn_More_Clicked, true));
                    if (detail.ProductType == "COMBO")
                    {
                        header.Children.Add(lineButton(AppResources.Extensions.Resources.GetString("edit"), btn_EditCombo_Clicked, true));
                    }
                }
                header.Children.Add(lineButton(AppResources.Extensions.Resources.GetString("delete"), btn_Delete_Clicked, true));
            }
        }

        private Button lineButton(string text, EventHandler clicked, bool enabled)
        {
            var button = new Button
            {
                Text = text,
                IsEnabled = enabled,
                TextColor = Color.FromHex("#525252"),
                BackgroundColor = Color.Transparent
            };
            button.Clicked += clicked;
            return button;
        }

        /// <summary>
        /// Shipping is not included: it is worked out at checkout, once the destination is
        /// known.
        /// </summary>
        private void showTotals(List<OrderDetailVM> details)
        {
            string symbol = AppSettings.Business.MainCurrencySymbol;
            lbl_SubTotal.Text = $"{AppResources.Extensions.Resources.GetString("subTotal")} : {symbol} {order.SubTotal:0.00}";
            lbl_Discount.Text = $"{AppResources.Extensions.Resources.GetString("discount")} : {symbol} {order.DiscountAmount + order.ShippingDiscount:0.00}";
            lbl_Tax.Text = $"{AppResources.Extensions.Resources.GetString("tax")} : {symbol} {order.TaxAmount:0.00}";
            lbl_Total.Text = $"{AppResources.Extensions.Resources.GetString("total")} : {symbol} {order.SubTotal - (order.DiscountAmount + order.ShippingDiscount) + order.TaxAmount:0.00}";
            // The order's discount also holds the lines' own offers: only a discount beyond them
            // comes from a coupon, and only then is there one to remove.
            btn_RemoveCoupon.IsVisible = order.DiscountAmount + order.ShippingDiscount > details.Sum(x => x.UnitDiscountAmount * (x.Quantity ?? 0));
        }

        private async void btn_Less_Clicked(object sender, EventArgs e)
        {
            await changeQuantity(sender as Button, -1);
        }

        private async void btn_More_Clicked(object sender, EventArgs e)
        {
            await changeQuantity(sender as Button, 1);
        }

        /// <summary>
        /// The store recomputes the order, so the cart is reloaded after a change.
        /// </summary>
        private async Task changeQuantity(Button button, int change)
        {
            var detail = button.BindingContext as OrderDetailVM;
            button.IsEnabled = false;
            Function.showLoading(true, "updatingOrder");
            if (await Cart.UpdateItem(detail.GroupItemID, (int)(detail.Quantity ?? 0) + change))
            {
                await loadCart();
            }
            else
            {
                Function.showError("errorProcess");
                button.IsEnabled = true;
            }
        }

        private async void btn_Delete_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var detail = button.BindingContext as OrderDetailVM;
            button.IsEnabled = false;
            Function.showLoading(true, "updatingOrder");
            // A gift card's line id is its gift-card detail id, removed through the gift-card
            // call.
            bool deleted = detail.IsGiftCard ? await Renberen.Api.GiftCard.deleteGiftCard(detail.GroupItemID) : await Cart.deleteItem(detail.GroupItemID);
            if (deleted)
            {
                await loadCart();
            }
            else
            {
                Function.showError("errorProcess");
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// A combo whose products the buyer chooses can have them changed here, as on the combo
        /// page: one quantity per product in stock, under the line.
        /// </summary>
        private async void btn_EditCombo_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var detail = button.BindingContext as OrderDetailVM;
            var content_shop = button.Parent.Parent as StackLayout;
            button.IsEnabled = false;
            Function.showLoading(true, "loading");
            ProductVM combo = await Renberen.Api.ProductCombos.GetProductCombo(detail.IdReference);
            Function.showLoading(false);
            if (combo != null && combo.ComboIsModifiable)
            {
                content_shop.Children.Add(comboEditor(combo, detail));
            }
            else
            {
                Function.showAlert("", "comboNotModifiable");
                button.IsEnabled = true;
            }
        }

        private Xamarin.Forms.View comboEditor(ProductVM combo, OrderDetailVM detail)
        {
            StackLayout editor = new StackLayout { Padding = new Thickness(10) };
            foreach (var item in combo.ComboDetail.Where(x => x.ProductFCInStock))
            {
                StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, BindingContext = item };
                Entry quantity = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 60, HorizontalTextAlignment = TextAlignment.Center };
                // Each product starts at 1, or 0 when the combo allows none of it, as on the
                // combo page.
                item.Quantity = (item.AllowedAmountForCombo == 0) ? 0 : 1;
                quantity.SetBinding(Entry.TextProperty, "Quantity", BindingMode.TwoWay);
                quantity.Behaviors.Add(new EntryLengthValidatorBehavior { Type = EntryLengthValidatorBehavior.TypeEntry.OnlyNumber, MaxLength = 4 });
                row.Children.Add(new Label { Text = item.productFCName, TextColor = Color.FromHex("#4d4d4d"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center });
                row.Children.Add(quantity);
                editor.Children.Add(row);
            }
            Button save = new Button { Text = AppResources.Extensions.Resources.GetString("save") };
            save.Clicked += async (sender, e) =>
            {
                save.IsEnabled = false;
                // As when the combo is added: the products in stock with a quantity, by code.
                var quantities = combo.ComboDetail.Where(x => x.ProductFCInStock && x.Quantity > 0).ToDictionary(x => x.ProductFCCode, x => x.Quantity);
                Function.showLoading(true, "updatingOrder");
                if (await Cart.updateComboItem(order.OrderId, detail.IdReference, JsonConvert.SerializeObject(quantities)))
                {
                    await loadCart();
                }
                else
                {
                    Function.showError("errorProcess");
                    save.IsEnabled = true;
                }
            };
            editor.Children.Add(save);
            return editor;
        }

        private async void btn_ApplyCoupon_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txt_Coupon.Text))
            {
                Function.showAlert("warning", string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("couponCode")), false);
                return;
            }
            Function.showLoading(true, "pleaseWait");
            try
            {
                // The coupon calls throw when the store does not answer.
                if (await Cart.insertCoupon(order.OrderId, txt_Coupon.Text.Trim()))
                {
                    txt_Coupon.Text = string.Empty;
                    await loadCart();
                    Function.showSuccess("couponApplied");
                }
                else
                {
                    Function.showError("couponNotApplied");
                }
            }
            catch (Exception)
            {
                Function.showError("errorProcess");
            }
        }

        private async void btn_RemoveCoupon_Clicked(object sender, EventArgs e)
        {
            Function.showLoading(true, "pleaseWait");
            try
            {
                if (await Cart.RemoveCoupon(order.OrderId))
                {
                    await loadCart();
                    Function.showSuccess("couponRemoved");
                }
                else
                {
                    Function.showError("errorProcess");
                }
            }
            catch (Exception)
            {
                Function.showError("errorProcess");
            }
        }

        /// <summary>
        /// A guest is asked to log in first; the cart reloads when the login closes. The tab's
        /// cart opens the payment choice on the NavigationPage above the home tabs, as the home
        /// tab opens its pages.
        /// </summary>
        private async void btn_Checkout_Clicked(object sender, EventArgs e)
        {
            if (!AppSettings.User.IsAuthenticated)
            {
                Function.RequestLogin(Navigation, false);
                return;
            }
            await (nav ?? Parent.Parent.Parent as NavigationPage).PushAsync(new MethodPaymentPage());
        }

        public delegate void SelectedPage();
    }
}

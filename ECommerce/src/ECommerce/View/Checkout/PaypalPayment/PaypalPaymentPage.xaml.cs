/*
 * Runs a multi-step checkout: the user fills a billing address with cascading country, department
 * and city pickers, may spend wallet balance and loyalty points, and then submits the order. The
 * steps are the children of contentGroup. Currentpage and PreviousPage index them, and loadPage
 * and unloadPage animate between steps and refresh the fare. refactorize recomputes what remains
 * to pay whenever a toggle or the totals change. btn_sendOrder_Clicked reloads the order and fare,
 * then either goes through PayPal and two server calls, or, when wallet and points cover
 * everything, converts the order directly, reporting progress in a log panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECommerce.Extensions;
using ECommerce.View.ProductDetail;
using ECommerce.View.ProductsComboTabbed;
using ECommerce.View.TermsAndConditions;
using Renberen.Entidades;
using Newtonsoft.Json;
using PayPal.Forms;
using PayPal.Forms.Abstractions;
using PayPal.Forms.Abstractions.Enum;
using Xamarin.Forms;

namespace ECommerce.View.Checkout.PaypalPayment
{
    public partial class PaypalPaymentPage : ContentPage
    {
        /// <summary>
        /// Line items of the current order. loadOrder fills them, and they are used for the product
        /// list, the fare request and the PayPal items.
        /// </summary>
        private List<OrderDetailVM> order_Detail;
        private List<RouteVM> route;
        private List<FareVM> fare;
        /// <summary>
        /// The route whose city the user picked. Changing country or department resets it to null,
        /// so step 0 validation stays blocked until a city is chosen again.
        /// </summary>
        private RouteVM destination;
        private OrderVM order;
        /// <summary>
        /// Index of the visible step in contentGroup.Children, and also of its dot in
        /// content_Dots.Children. PreviousPage is the step being left; unloadPage hides it and
        /// selectDot dims it.
        /// </summary>
        private int Currentpage;
        private int PreviousPage;
        private decimal _shipping;
        private decimal _total;
        private WalletVM wallet;
        private PointsUserVM points;
        private bool _isEnableBtnSendOrder;
        /// <summary>
        /// Set before this page opens another page or starts the purchase, so the next OnAppearing
        /// skips reloading routes and reopening the address popup. OnAppearing clears it again.
        /// </summary>
        public bool OnAnotherPage;
        /// <summary>
        /// Written by refactorize and read later by getDataOrder and the purchase flow. It holds
        /// the points to spend and their money value.
        /// </summary>
        private int pointsUsed;
        private decimal equivalentToPointsUsed;
        /// <summary>
        /// True while wallet and points leave something to pay. It enables the payment step and the
        /// note field.
        /// </summary>
        private bool enablePayment;
        private CheckoutFunctions CheckFunt;

        /// <summary>
        /// Raises change notification because the page is its own BindingContext.
        /// </summary>
        private decimal Shipping
        {
            get { return _shipping; }
            set
            {
                _shipping = value;
                OnPropertyChanged(nameof(Shipping));
            }
        }

        private decimal Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        /// <summary>
        /// Set true only after a successful fare lookup, and false on step 0 or when the fare
        /// fails.
        /// </summary>
        private bool IsEnableBtnSendOrder
        {
            get { return _isEnableBtnSendOrder; }
            set
            {
                _isEnableBtnSendOrder = value;
                OnPropertyChanged(nameof(IsEnableBtnSendOrder));
            }
        }

        /// <summary>
        /// Set by the back and next handlers. While true, validate passes without checking, so
        /// going back is never blocked by incomplete fields.
        /// </summary>
        public bool IsBack { get; private set; }

        public PaypalPaymentPage()
        {
            // The page binds to itself, so the notifying properties above are visible to the XAML
            // bindings.
            BindingContext = this;
            InitializeComponent();

            var tapBack = new TapGestureRecognizer();
            tapBack.Tapped += stBack_Tapped;
            stBack.GestureRecognizers.Add(tapBack);

            var tapNext = new TapGestureRecognizer();
            tapNext.Tapped += stNext_Tapped;
            stNext.GestureRecognizers.Add(tapNext);

            // The helper gets this page. Its address-selected event feeds selectAddressList, which
            // copies a saved address into the form.
            CheckFunt = new CheckoutFunctions(this);
            CheckFunt.SelectedAddressList_Event += selectAddressList;
        }

        protected override async void OnAppearing()
        {
            // The loading overlay covers the whole sequence. The order and the current step are
            // reloaded on every appearance, so returning from a product page shows fresh totals.
            // Dots, routes and the address popup are set up only when this page did not just open
            // another one.
            Renberen.Function.showLoading(true, "pleaseWait", true);
            await loadOrder();
            loadPage();
            if (!OnAnotherPage)
            {
                base.OnAppearing();
                createDotIndicators();
                await loadRoute();
                // On the first step, offer the saved billing addresses straight away.
                if (Currentpage == 0)
                    await CheckFunt.showAddressList(content_PopUp, contentView_popup, CheckoutFunctions.TypeUserAddress.BILLING);
            }
            OnAnotherPage = false;
            Renberen.Function.showLoading(false, "", true);
        }

        private void openProduct_Tapped(object sender, EventArgs e)
        {
            // Each product tile's BindingContext is its order line. "COMBO" opens the combo page,
            // and any other type opens the product detail page.
            var product = (sender as Xamarin.Forms.View).BindingContext as OrderDetailVM;
            OnAnotherPage = true;
            switch (product.ProductType)
            {
                case "COMBO":
                    Navigation.PushAsync(new ProductsComboTabbedPage(product.IdReference));
                    break;
                case "PRODUCT":
                default:
                    Navigation.PushAsync(new ProductDetailPage(product.IdReference));
                    break;
            }
        }

        /// <summary>
        /// On the first step this leaves the checkout. Otherwise it moves one step back. validate
        /// returns true here because IsBack was just set.
        /// </summary>
        private async void stBack_Tapped(object sender, EventArgs e)
        {
            IsBack = true;
            if (Currentpage < 0)
                return;

            if (Currentpage > 0)
            {
                if (validate(Currentpage))
                {
                    PreviousPage = Currentpage;
                    Currentpage--;
                    loadPage();
                }
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Advances only from a step that is not the last and that validates. With three steps,
        /// tapping Next on step 2 does nothing.
        /// </summary>
        private void stNext_Tapped(object sender, EventArgs e)
        {
            IsBack = false;
            if (Currentpage < contentGroup.Children.Count - 1 && validate(Currentpage))
            {
                PreviousPage = Currentpage;
                Currentpage++;
                loadPage();
            }
        }

        private void picker_Country_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The full route list lives in the country picker's BindingContext, as loadRoute
            // placed it there.
            var routes = picker_Country.BindingContext as List<RouteVM>;
            try
            {
                // The country's routes become the department picker's source list. The department
                // picker shows distinct department names, its selection is cleared and the city
                // list is emptied. Any exception leaves the pickers as they were.
                var byCountry = routes.Where(x => x.Country.Equals(picker_Country.SelectedItem as string)).ToList();
                picker_Department.BindingContext = byCountry;
                picker_Department.ItemsSource = byCountry
                    .Distinct(new RouterVMDepartmentEqualityComparer())
                    .Select(x => x.Department)
                    .ToList();
                picker_Department.SelectedIndex = -1;
                picker_City.ItemsSource = null;
            }
            catch (Exception)
            {
            }
            // A new country invalidates any earlier city choice, even when the filtering failed.
            destination = null;
        }

        private void picker_Department_SelectedIndexChanged(object sender, EventArgs e)
        {
            var routes = picker_Department.BindingContext as List<RouteVM>;
            try
            {
                // Filters by both country and department, so a department name shared by two
                // countries does not mix their cities.
                var byDepartment = routes
                    .Where(x => x.Country.Equals(picker_Country.SelectedItem as string) && x.Department.Equals(picker_Department.SelectedItem as string))
                    .ToList();
                // The city picker keeps the matching routes, so the city handler can find the
                // chosen route without searching the full list.
                picker_City.BindingContext = byDepartment;
                picker_City.ItemsSource = byDepartment.Select(x => x.City).ToList();
                picker_City.SelectedIndex = -1;
                picker_City.SelectedPosition = -1;
            }
            catch (Exception)
            {
            }
            destination = null;
        }

        private void picker_City_SelectedIndexChanged(object sender, EventArgs e)
        {
            var routes = picker_City.BindingContext as List<RouteVM>;
            try
            {
                // Find returns the first route with that city, or null when there is none. An
                // exception also yields null.
                destination = routes.Find(x => x.City.Equals(picker_City.SelectedItem as string));
            }
            catch (Exception)
            {
                destination = null;
            }
        }

        private async void btn_sendOrder_Clicked(object sender, EventArgs e)
        {
            var dataOrder = new Dictionary<string, string>();
            var paymentItems = new List<PayPalItem>();
            bool badResponse = false;
            // The total shown when the button was pressed. It is captured before updateOrder,
            // which reloads the order and refetches the fare.
            decimal totalPay = Total;
            OnAnotherPage = true;
            btn_sendOrder.IsEnabled = false;

            bool confirmed = await DisplayAlert(
                StringExtension.GetResource("warning"),
                StringExtension.GetResource("sureWantMakePurchase"),
                StringExtension.GetResource("ok"),
                StringExtension.GetResource("cancel"));

            if (confirmed)
            {
                initLogs();
                addLogs(StringExtension.GetResource("updatingOrder"), 0, Color.DarkGray);
                await updateOrder();
                // Total is restored to the captured value after the refresh, so the server calls
                // below use the amount the user confirmed.
                Total = totalPay;

                if (order != null)
                {
                    addLogs(StringExtension.GetResource("compilingData"), 10, Color.DarkGray);
                    dataOrder = await getDataOrder();
                    addLogs(StringExtension.GetResource("changingOrderStatus"), 25, Color.DarkGray);

                    // Wallet is applied first and points second, and each one clamps the payable
                    // amount at zero. For example, a total of 50 with a wallet of 30 and points
                    // worth 15 leaves 5 for PayPal. A wallet of 60 leaves 0 and takes the direct
                    // path.
                    if (wallet != null && Sw_useWallet.IsToggled)
                    {
                        if (wallet.Balance >= totalPay)
                            totalPay = 0;
                        else
                            totalPay -= wallet.Balance;
                    }

                    if (Sw_usePoints.IsToggled && totalPay > 0 && points != null)
                    {
                        if (equivalentToPointsUsed >= totalPay)
                            totalPay = 0;
                        else
                            totalPay -= equivalentToPointsUsed;
                    }

                    // When something remains, the order is first registered on the server as a
                    // PayPal order with the full total and shipping, and only then is the PayPal
                    // purchase started.
                    if (totalPay > 0)
                    {
                        bool inserted = await Renberen.Api.Checkout.InsertPaypalOrder(
                            JsonConvert.SerializeObject(dataOrder),
                            order.OrderId,
                            Shipping.ToString(),
                            AppSettings.User.Email,
                            Renberen.Function.getIp(),
                            Total.ToString(),
                            order.ShippingDiscount.ToString());

                        if (inserted)
                        {
                            addLogs(StringExtension.GetResource("processingPayment"), 40, Color.DarkGray);

                            // A null quantity becomes 0, and the cast to uint drops any fraction.
                            // An empty description is sent as "-".
                            order_Detail.ForEach(product => paymentItems.Add(new PayPalItem(
                                string.IsNullOrEmpty(product.Description) ? "-" : product.Description,
                                (uint)(product.Quantity ?? 0.00m),
                                product.UnitPriceAmount,
                                AppSettings.Business.MainCurrencyCode,
                                product.IdReference)));

                            // Discount, wallet and points are added as single items with negative
                            // prices, so the item list carries the same deductions as the order.
                            if (order.DiscountAmount > 0)
                                paymentItems.Add(new PayPalItem("Discount", 1, -order.DiscountAmount, AppSettings.Business.MainCurrencyCode, "Discount"));

                            if (wallet != null && Sw_useWallet.IsToggled)
                                paymentItems.Add(new PayPalItem("Wallet", 1, -wallet.Balance, AppSettings.Business.MainCurrencyCode, "Wallet"));

                            if (Sw_usePoints.IsToggled && totalPay > 0 && points != null)
                                paymentItems.Add(new PayPalItem("Points", 1, -equivalentToPointsUsed, AppSettings.Business.MainCurrencyCode, "Points"));

                            // Shipping and tax are rounded to two decimals and passed separately
                            // from the items.
                            PaymentResult result = await CrossPayPalManager.Current.Buy(
                                paymentItems.ToArray(),
                                Math.Round(Shipping, 2),
                                Math.Round(order.TaxAmount, 2),
                                null,
                                PaymentIntent.Order);

                            if (result.Status == PayPalStatus.Successful)
                            {
                                addLogs(StringExtension.GetResource("sendingMailChangingOrderStatus"), 70, Color.DarkGray);
                                string accessToken = Renberen.Function.getAccesToken();
                                // The payer id is looked up from the PayPal response id with a
                                // fresh access token. A null result is sent as an empty string.
                                string payerId = Renberen.Function.getPayerId(result.ServerResponse.Response.Id, accessToken);

                                // Converts the registered PayPal order into a real order using the
                                // amount actually charged, rounded. When the wallet switch is off,
                                // a fixed marker is sent instead of a wallet id.
                                bool converted = await Renberen.Api.Checkout.convertPayPalToOrder(
                                    order.OrderId,
                                    JsonConvert.SerializeObject(dataOrder),
                                    Renberen.Function.getIp(),
                                    Math.Round(totalPay, 2).ToString(),
                                    result.ServerResponse.Response.Id,
                                    payerId ?? string.Empty,
                                    Sw_useWallet.IsToggled ? wallet.WalletId : "WALLETISNOTCHECKED",
                                    Sw_usePoints.IsToggled.ToString());

                                // The analytics transaction is sent whether or not the conversion
                                // succeeded.
                                CheckFunt.sendTransactionToGoogleAnalytics(Total, Shipping, order, order_Detail, wallet, Sw_useWallet.IsToggled, points, Sw_usePoints.IsToggled, equivalentToPointsUsed);

                                if (converted)
                                {
                                    addLogs(StringExtension.GetResource("orderShipped"), 100, Color.DarkGray);
                                    await DisplayAlert("", StringExtension.GetResource("orderShipped"), "Ok");
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // The payment went through but the order conversion failed.
                                    // badResponse keeps the log panel open so this red message
                                    // stays visible.
                                    addLogs(StringExtension.GetResource("paymentProcessedBut"), 90, Color.Red);
                                    badResponse = true;
                                }
                            }
                            else
                            {
                                // The PayPal purchase was not successful. badResponse stays false,
                                // so the log panel is closed below.
                                addLogs(string.Empty, 0, Color.Red);
                            }
                        }
                        else
                        {
                            addLogs(StringExtension.GetResource("problemChangingOrderStatus"), 0, Color.Red);
                            badResponse = true;
                        }
                    }
                    else
                    {
                        // Wallet and points cover the whole amount, so no PayPal call is made. The
                        // order is converted directly with the full Total and the form data as a
                        // dictionary.
                        addLogs(StringExtension.GetResource("sendingMailChangingOrderStatus"), 70, Color.DarkGray);

                        bool converted = await Renberen.Api.Checkout.convertOrderWallet(
                            order.OrderId,
                            dataOrder,
                            Total.ToString(),
                            Renberen.Function.getIp(),
                            AppSettings.Business.MainCurrencySymbol,
                            Shipping);

                        if (converted)
                        {
                            addLogs(StringExtension.GetResource("orderShipped"), 100, Color.DarkGray);
                            await DisplayAlert("", StringExtension.GetResource("orderShipped"), "Ok");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            addLogs(StringExtension.GetResource("errorProcess"), 0, Color.DarkGray);
                            await DisplayAlert("", StringExtension.GetResource("errorProcess"), "Ok");
                        }
                    }
                }

                // The panel closes after success, cancellation of PayPal or a missing order, but
                // stays open after a server failure.
                if (!badResponse)
                    closeLogs();
            }

            // Reached on every path, including when the user cancels the confirmation.
            btn_sendOrder.IsEnabled = true;
        }

        /// <summary>
        /// Shows a status message in the given color and animates the progress bar linearly to the
        /// given value over 250 ms.
        /// </summary>
        private void addLogs(string text, double progress, Color color)
        {
            lbl_Logs.Text = text;
            lbl_Logs.TextColor = color;
            progressTransaction.ProgressTo(progress, 250, Easing.Linear);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The terms page is modal. The flag stops its dismissal from reloading routes here.
            OnAnotherPage = true;
            Navigation.PushModalAsync(new TermsAndConditionsPage
            {
                Title = StringExtension.GetResource("termsAndConditionOnline")
            });
        }

        private void ClosePopUp_Tapped(object sender, EventArgs e)
        {
            var image = sender as Image;
            // The close image is disabled while its animation starts and the popup hides, then
            // enabled again.
            image.IsEnabled = false;
            GeneralViews.Animation(image, 200);
            contentView_popup.IsVisible = false;
            image.IsEnabled = true;
        }

        private void Sw_useWallet_Toggled(object sender, ToggledEventArgs e)
        {
            // Turning either switch recomputes the wallet and points deductions and the remaining
            // amount.
            refactorize();
        }

        private void Sw_usePoints_Toggled(object sender, ToggledEventArgs e)
        {
            refactorize();
        }

        /// <summary>
        /// Copies a saved address into the form. Country, department and city are set in that
        /// order, so each picker's change handler fills the next picker's list before the next
        /// value is selected. The city then resolves the destination.
        /// </summary>
        private void selectAddressList(UserAddressVM address)
        {
            if (address == null)
                return;

            txt_name.Text = address.FirstName;
            txt_surNames.Text = address.LastName;
            txt_DirectionOne.Text = address.AddressLine1;
            txt_DirectionTwo.Text = address.AddressLine2;
            txt_Note.Text = address.DeliveryNote;
            txt_ConventionalPhone.Text = address.Phone;
            picker_Country.SelectedItem = address.Country;
            picker_Department.SelectedItem = address.StateDepartment;
            picker_City.SelectedItem = address.TownCity;
            contentView_popup.IsVisible = false;
        }

        private async void Icon_SelectAddress_Clicked(object sender, EventArgs e)
        {
            // The button toggles the address popup, and only on the first step can it open the
            // popup.
            if (Currentpage == 0 && !contentView_popup.IsVisible)
                await CheckFunt.showAddressList(content_PopUp, contentView_popup, CheckoutFunctions.TypeUserAddress.BILLING);
            else
                contentView_popup.IsVisible = false;
        }

        private async Task loadOrder()
        {
            // The product list is cleared first. Lines are loaded only when the order header
            // exists and has an id. Wallet and points are fetched in every case.
            order = await Renberen.Api.Cart.getOrderHeader();
            product_Content.Children.Clear();
            if (order != null && !string.IsNullOrEmpty(order.OrderId))
            {
                order_Detail = await Renberen.Api.Cart.GetOrderDetail(order.OrderId);
                CheckFunt.populateproduct(order_Detail, product_Content, openProduct_Tapped);
            }
            wallet = await Renberen.Api.Wallet.GetBalance();
            points = await Renberen.Api.Points.GetPointsUser();
            indicatorOrders.IsRunning = false;
            sl_contentIndicator.IsVisible = false;
        }

        /// <summary>
        /// Fills the summary labels and then recomputes the deductions. The subtotal includes
        /// discounts and tax: 100 - (10 + 5) + 8 shows 93.00. Shipping and Total come from the last
        /// fare lookup.
        /// </summary>
        public void populateHeaderOrder(OrderVM order)
        {
            string symbol = AppSettings.Business.MainCurrencySymbol;
            decimal subTotal = order.SubTotal - (order.DiscountAmount + order.ShippingDiscount) + order.TaxAmount;

            lbl_subTotal.Text = string.Format(" {0} {1} ", symbol, Math.Round(subTotal, 2).ToString("0.00"));
            lbl_Shipping.Text = string.Format(" {0} {1} ", symbol, Math.Round(Shipping, 2).ToString("0.00"));
            lbl_ShippingDiscount.Text = string.Format(" {0} {1} ", symbol, Math.Round(order.ShippingDiscount, 2).ToString("0.00"));
            lbl_Total.Text = string.Format(" {0} {1} ", symbol, Math.Round(Total, 2).ToString("0.00"));
            refactorize();
        }

        /// <summary>
        /// Resets the summary labels to a bare "0.00" without the currency symbol. The points label
        /// is left to refactorize.
        /// </summary>
        public void clearHeaderOrder()
        {
            lbl_subTotal.Text = "0.00";
            lbl_Shipping.Text = "0.00";
            lbl_Wallet.Text = "0.00";
            lbl_ShippingDiscount.Text = "0.00";
            lbl_Total.Text = "0.00";
        }

        /// <summary>
        /// Computes the remaining amount: the wallet is taken off Total first, then points.
        /// pointsUsed is the remainder divided by the conversion rate, truncated, and capped at the
        /// user's remaining points. For example, Total 50 and wallet 20 leave 30. With a rate of
        /// 0.5 and 40 points, 60 points are wanted, the cap gives 40 worth 20, and 10 remains.
        /// </summary>
        private void refactorize()
        {
            decimal remaining = Total;
            string symbol = AppSettings.Business.MainCurrencySymbol;
            Sw_usePoints.IsEnabled = true;
            Sw_useWallet.IsEnabled = true;

            if (Sw_useWallet.IsToggled && wallet != null)
            {
                lbl_Wallet.Text = string.Format(" {0} -{1} ", symbol, Math.Round(wallet.Balance, 2).ToString("0.00"));
                // A wallet that covers the whole total makes points pointless, so the points
                // switch is turned off and locked.
                if (wallet.Balance >= Total)
                {
                    Sw_usePoints.IsToggled = false;
                    Sw_usePoints.IsEnabled = false;
                }

                if (wallet.Balance >= remaining)
                    remaining = 0;
                else
                    remaining -= wallet.Balance;
            }
            else
            {
                lbl_Wallet.Text = string.Format("{0} {1}", symbol, "0.00");
            }

            if (Sw_usePoints.IsToggled && points != null && remaining > 0)
            {
                pointsUsed = (int)Math.Truncate(remaining / points.Convertion);
                equivalentToPointsUsed = Math.Round(pointsUsed * points.Convertion, 2);
                if (pointsUsed >= points.Remaining)
                {
                    pointsUsed = points.Remaining;
                    equivalentToPointsUsed = Math.Round(pointsUsed * points.Convertion, 2);
                }

                if (equivalentToPointsUsed >= remaining)
                {
                    remaining = 0;
                }
                else
                {
                    remaining -= equivalentToPointsUsed;
                    if (remaining <= 0)
                    {
                        Sw_useWallet.IsToggled = false;
                        Sw_useWallet.IsEnabled = false;
                    }
                }

                lbl_titlePoints.Text = string.Format("{0} ({1})", StringExtension.GetResource("points"), pointsUsed);
                lbl_Points.Text = string.Format(" {0} -{1} ", symbol, equivalentToPointsUsed);
            }
            else
            {
                lbl_titlePoints.Text = string.Format("{0}", StringExtension.GetResource("points"));
                lbl_Points.Text = string.Format("{0} {1}", symbol, "0.00");
            }

            // Payment step 1 and the note field are enabled only while something is left to pay.
            // If the user is past step 1 while it fails validation, they are sent back to it.
            enablePayment = remaining > 0;
            contentGroup.Children[1].IsEnabled = enablePayment;
            txt_Note.IsEnabled = enablePayment;

            if (Currentpage > 1 && enablePayment && !validate(1))
            {
                PreviousPage = Currentpage;
                Currentpage = 1;
                loadPage();
            }
        }

        private async Task<Dictionary<string, string>> getDataOrder()
        {
            // The device location is added as the transaction origin, which formats its country
            // name and city.
            var location = await Renberen.Function.GetLocation();
            // The keys are the field names sent to the checkout API. WalletId is empty when the
            // wallet switch is off.
            return new Dictionary<string, string>
            {
                { "Idt", txt_identification.Text },
                { "NameUser", txt_name.Text },
                { "LastName", txt_surNames.Text },
                { "Line1", txt_DirectionOne.Text },
                { "Line2", txt_DirectionTwo.Text },
                { "PhoneUser", txt_ConventionalPhone.Text },
                { "UserNotes", txt_Note.Text },
                { "Country", picker_Country.SelectedItem as string },
                { "Department", picker_Department.SelectedItem as string },
                { "City", picker_City.SelectedItem as string },
                { "ReceiveByTheUser", Sw_myOrder.IsToggled.ToString() },
                { "hfTransactionOrigin", string.Format("{0}, {1} ", location.country_name, location.city) },
                { "WalletId", Sw_useWallet.IsToggled ? wallet.WalletId : string.Empty },
                { "Pointsischeked", Sw_usePoints.IsToggled.ToString() },
                { "PointsAcummulate", pointsUsed.ToString() },
                { "AmountPoint", equivalentToPointsUsed.ToString() }
            };
        }

        /// <summary>
        /// Before a purchase, the order, wallet and points are reloaded, the summary is cleared and
        /// the fare is fetched again, so the totals reflect the server state.
        /// </summary>
        private async Task updateOrder()
        {
            await loadOrder();
            clearHeaderOrder();
            await getFare();
        }

        private void initLogs()
        {
            content_Logs.IsVisible = true;
        }

        private void closeLogs()
        {
            content_Logs.IsVisible = false;
        }

        /// <summary>
        /// Sets the buttons, hides the step being left and moves the dots, then fades and slides
        /// the current step to x 0 and scrolls to the top. Callers do not await it, so the fare
        /// lookup below finishes after they return.
        /// </summary>
        private async void loadPage()
        {
            actionButtons();
            unloadPage();
            selectDot();

            var page = contentGroup.Children[Currentpage] as StackLayout;
            page.FadeTo(1, 150, Easing.BounceIn);
            page.TranslateTo(0, 0, 250, Easing.BounceIn);
            page.IsVisible = true;
            await scroll_content.ScrollToAsync(0, 0, false);

            switch (Currentpage)
            {
                case 0:
                    // The address step cannot send the order, and the wallet and points options
                    // are hidden.
                    IsEnableBtnSendOrder = false;
                    content_Wallet.IsVisible = false;
                    content_Points.IsVisible = false;
                    break;
                case 1:
                    showWalletAndPoints();
                    await getFare();
                    break;
                case 2:
                    showWalletAndPoints();
                    // The final step clears the summary before the fare refills it, so no stale
                    // amounts are shown in between.
                    clearHeaderOrder();
                    await getFare();
                    break;
            }
        }

        /// <summary>
        /// Shows the wallet and points offers only when there is something to spend, and otherwise
        /// turns the matching switch off. The points offer shows their money value, which is the
        /// remaining points times the conversion rate.
        /// </summary>
        public void showWalletAndPoints()
        {
            string symbol = AppSettings.Business.MainCurrencySymbol;

            if (wallet != null && wallet.Balance > 0)
            {
                lbl_AmountWallet.Text = string.Format(
                    StringExtension.GetResource("questionWantToUseWallet"),
                    string.Format("{0} {1}", symbol, wallet.Balance));
                content_Wallet.IsVisible = true;
            }
            else
            {
                content_Wallet.IsVisible = false;
                Sw_useWallet.IsToggled = false;
            }

            if (points != null && points.Remaining > 0)
            {
                lbl_AmountPoints.Text = string.Format(
                    StringExtension.GetResource("questionWantToUsePoints"),
                    points.Remaining,
                    string.Format("{0} {1}", symbol, Math.Round(points.Remaining * points.Convertion, 2)));
                content_Points.IsVisible = true;
            }
            else
            {
                content_Points.IsVisible = false;
                Sw_usePoints.IsToggled = false;
            }
        }

        private async Task getFare()
        {
            // The fare depends on the selected destination's route id and the current order lines.
            // A null result or one carrying an exception disables sending and leaves Total and
            // Shipping unchanged.
            CheckoutFare result = await CheckFunt.getFare(destination.DestinationId, order, order_Detail, Total);
            if (result != null && result.Exception == null)
            {
                Total = result.Total;
                Shipping = result.Shipping;
                fare = result.fare;
                populateHeaderOrder(order);
                IsEnableBtnSendOrder = true;
            }
            else
            {
                IsEnableBtnSendOrder = false;
            }
        }

        private async Task loadRoute()
        {
            // The full route list becomes the country picker's BindingContext for the cascading
            // handlers. Countries are listed once each through the country comparer.
            route = await Renberen.Api.Routes.GetRoute();
            if (route != null)
            {
                picker_Country.BindingContext = route;
                picker_Country.ItemsSource = route
                    .Distinct(new RouterVMCountryEqualityComparer())
                    .Select(x => x.Country)
                    .ToList();
                picker_Country.SelectedIndex = -1;
            }
            picker_Department.ItemsSource = null;
            picker_City.ItemsSource = null;
        }

        /// <summary>
        /// When going back, it returns true without checking. Step 0 checks the required fields in
        /// order and stops at the first empty one, which gets its own alert, then requires a
        /// resolved destination. Step 1 always passes. Any other step falls through to an
        /// "allFields" alert and false. The alerts are not awaited, and an exception yields false.
        /// </summary>
        private bool validate(int op)
        {
            bool valid = false;
            try
            {
                if (IsBack)
                    return true;

                switch (op)
                {
                    case 0:
                        if (warnIfEmpty(txt_identification.Text, "identification")
                            || warnIfEmpty(txt_name.Text, "name")
                            || warnIfEmpty(txt_surNames.Text, "surNames")
                            || warnIfEmpty(txt_DirectionOne.Text, "address1")
                            || warnIfEmpty(txt_ConventionalPhone.Text, "conventionalPhone")
                            || warnIfEmpty(picker_Country.SelectedItem as string, "country")
                            || warnIfEmpty(picker_Department.SelectedItem as string, "department")
                            || warnIfEmpty(picker_City.SelectedItem as string, "city"))
                            return false;

                        if (destination == null)
                        {
                            DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("Uncertaindestiny"), "Ok");
                            return false;
                        }
                        valid = true;
                        break;
                    case 1:
                        valid = true;
                        break;
                }

                if (!valid)
                    DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("allFields"), "Ok");
            }
            catch (Exception)
            {
            }
            return valid;
        }

        private bool warnIfEmpty(string value, string fieldKey)
        {
            // Whitespace-only text counts as empty. For an empty value it alerts with the
            // localized field name and returns true.
            if (!string.IsNullOrEmpty(value?.Trim()))
                return false;

            DisplayAlert(
                StringExtension.GetResource("warning"),
                string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource(fieldKey)),
                "Ok");
            return true;
        }

        private void selectDot()
        {
            // Called on the first load with both indexes equal, so no dot changes and
            // createDotIndicators' initial opacities stand.
            if (Currentpage == PreviousPage)
                return;

            var current = content_Dots.Children[Currentpage] as Image;
            var previous = content_Dots.Children[PreviousPage] as Image;
            current.Opacity = 1;
            previous.Opacity = 0.5;
        }

        private void createDotIndicators()
        {
            content_Dots.Children.Clear();
            // One dot per step, with only the current step's dot at full opacity.
            for (int index = 0; index < contentGroup.Children.Count; index++)
            {
                var dot = new Image
                {
                    BindingContext = index,
                    Source = EmbeddedImage.getImageSource("pointSelected.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 10,
                    WidthRequest = 10
                };
                if (Currentpage != index)
                    dot.Opacity = 0.5;
                content_Dots.Children.Add(dot);
            }
        }

        private void actionButtons()
        {
            if (Currentpage > 0)
            {
                lblBack.Text = StringExtension.GetResource("back");
                stBack.IsVisible = true;
            }
            else
            {
                stBack.IsVisible = false;
            }

            // Next is hidden on the last step, and Back is hidden on the first.
            stNext.IsVisible = Currentpage < contentGroup.Children.Count - 1;
        }

        private void unloadPage()
        {
            // On the first load both indexes point at the same step, so that step is faded out and
            // moved away here before loadPage brings it back.
            var page = contentGroup.Children[PreviousPage] as StackLayout;
            page.FadeTo(0, 150, Easing.BounceOut);
            // The previous step is moved one screen width to the left. loadPage brings the current
            // step back to x 0. Step 1 starts hidden at x 0.
            page.TranslateTo(-1 * Application.Current.MainPage.Width, 0, 250, Easing.BounceOut);
        }
    }
}

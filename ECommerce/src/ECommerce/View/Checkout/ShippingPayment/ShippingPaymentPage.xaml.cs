/*
 * Runs a three-step checkout wizard: billing and shipping details, card payment, and a final
 * review with the send-order button. The steps are the children of contentGroup, and Currentpage
 * indexes them. loadPage shows one step, and validate gates each move forward. The country,
 * department and city pickers narrow the route list down to a destination, and getFare uses that
 * destination to price the order. refactorize then applies any wallet balance and loyalty points
 * to decide whether a card charge is still needed. btn_sendOrder_Clicked either charges the card
 * and converts the order, or converts it using wallet and points only.
 */
using ECommerce.CustomControl;
using ECommerce.Encryptor;
using ECommerce.Extensions;
using ECommerce.IServices;
using ECommerce.View.TermsAndConditions;
using Renberen;
using Renberen.Api;
using Renberen.DbContext;
using Renberen.Entidades;
using Renberen.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Checkout.ShippingPayment
{
    public partial class ShippingPaymentPage : ContentPage
    {
        #region Attributes

        /// <summary>
        /// Lines of the current cart order, filled by loadOrder when the header has an OrderId;
        /// they are rendered as product rows and passed to getFare and the analytics report.
        /// </summary>
        private List<OrderDetailVM> order_Detail;
        /// <summary>
        /// The full route list from Routes.GetRoute; loadRoute stores it in
        /// picker_Country.BindingContext, and the picker handlers filter it from there.
        /// </summary>
        private List<RouteVM> route;
        private List<FareVM> fare;
        /// <summary>
        /// The route picked through the city picker. A country or department change resets it to
        /// null, validate on step 0 refuses to continue while it is null, and getFare reads its
        /// DestinationId.
        /// </summary>
        private RouteVM destination;
        private OrderVM order;
        /// <summary>
        /// Index of the visible step in contentGroup.Children; loadPage, actionButtons and
        /// selectDot all read it.
        /// </summary>
        private int Currentpage;
        /// <summary>
        /// The step being left; unloadPage animates it out and selectDot dims its dot, so it must
        /// be set before Currentpage changes.
        /// </summary>
        private int PreviousPage;
        private decimal _shipping;
        /// <summary>
        /// Shipping and Total raise OnPropertyChanged because the page is its own BindingContext;
        /// getFare sets both from the fare result.
        /// </summary>
        private decimal Shipping { get { return _shipping; } set { _shipping = value; OnPropertyChanged("Shipping"); } }
        private decimal _total;
        private decimal Total { get { return _total; } set { _total = value; OnPropertyChanged("Total"); } }
        /// <summary>
        /// True after a back tap and false after a next tap. validate then accepts everything, and
        /// loadPage skips the card-scanner prefill on step 1.
        /// </summary>
        public bool IsBack { get; private set; }
        private WalletVM wallet;
        private PointsUserVM points;
        private bool _isEnableBtnSendOrder;
        /// <summary>
        /// Enabled only after getFare returns a result without an exception, and disabled on step 0
        /// or when pricing fails.
        /// </summary>
        public bool IsEnableBtnSendOrder { get { return _isEnableBtnSendOrder; } set { _isEnableBtnSendOrder = value; OnPropertyChanged("IsEnableBtnSendOrder"); } }
        /// <summary>
        /// Set just before navigating to a product page, the terms page or the card scanner, so the
        /// next OnAppearing keeps the wizard state instead of reloading routes and dots;
        /// OnAppearing clears it again.
        /// </summary>
        public bool OnAnotherPage;
        /// <summary>
        /// Number of points applied and their currency value, computed by refactorize and later
        /// read by btn_sendOrder_Clicked and getDataOrder.
        /// </summary>
        private int pointsUsed = 0;
        private decimal equivalentToPointsUsed = 0;
        /// <summary>
        /// Map the display text shown in the pickers to the codes sent on: the year text to itself,
        /// localized month names to "01".."12", and card names to "1".."6".
        /// </summary>
        private Dictionary<string, string> dic_ExpirationMonth = new Dictionary<string, string>();
        private Dictionary<string, string> dic_Expirationyear = new Dictionary<string, string>();
        private Dictionary<string, string> dic_CardType = new Dictionary<string, string>();
        /// <summary>
        /// True when an amount is still left after the wallet and points, meaning a card charge is
        /// needed; getDataOrder only adds card fields when it is set.
        /// </summary>
        private bool enablePayment = false;
        private CheckoutFunctions CheckFunt;

        #endregion

        #region Constructor


        /// <summary>
        /// The BindingContext is set before InitializeComponent so the XAML bindings resolve
        /// against this page. Gesture wiring and populateData follow InitializeComponent because
        /// they use the named controls it creates.
        /// </summary>
        public ShippingPaymentPage()
        {
            BindingContext = this;
            InitializeComponent();
            TapGestureRecognizer backTap = new TapGestureRecognizer();
            backTap.Tapped += stBack_Tapped;
            stBack.GestureRecognizers.Add(backTap);
            TapGestureRecognizer nextTap = new TapGestureRecognizer();
            nextTap.Tapped += stNext_Tapped;
            stNext.GestureRecognizers.Add(nextTap);
            CheckFunt = new CheckoutFunctions(this);
            CheckFunt.SelectedAddressList_Event += selectAddressList;
            populateData();
        }

        /// <summary>
        /// loadOrder has to run before loadPage because steps 1 and 2 use order, wallet and points.
        /// When returning from another page, only those two reloads run; the dots, the route
        /// pickers and the address popup are left as they were.
        /// </summary>
        protected override async void OnAppearing()
        {
            Function.showLoading(true, "pleaseWait", true);
            await loadOrder();
            await loadPage();
            if (!OnAnotherPage)
            {
                base.OnAppearing();
                createDotIndicators();
                await loadRoute();
                if (Currentpage == 0)
                {
                    // On the first step, the saved billing addresses are offered right away;
                    // choosing one fills the form through selectAddressList.
                    await CheckFunt.showAddressList(content_PopUp, contentView_popup, CheckoutFunctions.TypeUserAddress.BILLING);
                }
                contentGroup.IsVisible = true;
            }
            OnAnotherPage = false;
            Function.showLoading(false, "", true);
        }

        /// <summary>
        /// Opens the tapped cart line. A ProductType of "COMBO" opens the combo page, and every
        /// other type opens the single product detail. OnAnotherPage is set so coming back does not
        /// reset the wizard.
        /// </summary>
        private void openProduct_Tapped(object sender, EventArgs e)
        {
            OrderDetailVM detail = (sender as Xamarin.Forms.View).BindingContext as OrderDetailVM;
            OnAnotherPage = true;
            switch (detail.ProductType)
            {
                case "COMBO":
                    Navigation.PushAsync(new View.ProductsComboTabbed.ProductsComboTabbedPage(detail.IdReference));
                    break;
                case "PRODUCT":
                    Navigation.PushAsync(new View.ProductDetail.ProductDetailPage(detail.IdReference));
                    break;
                default:
                    Navigation.PushAsync(new View.ProductDetail.ProductDetailPage(detail.IdReference));
                    break;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// IsBack is set first, so validate returns true and going back is never blocked by empty
        /// fields. On step 0 the whole page is popped instead.
        /// </summary>
        private async void stBack_Tapped(object sender, EventArgs e)
        {
            IsBack = true;
            if (Currentpage >= 0)
            {
                if (Currentpage > 0)
                {
                    if (validate(Currentpage))
                    {
                        PreviousPage = Currentpage;
                        Currentpage--;
                        await loadPage();
                    }
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Moves forward only if there is a later step and the current step passes validate; the
        /// last step has no next action.
        /// </summary>
        private async void stNext_Tapped(object sender, EventArgs e)
        {
            IsBack = false;
            if (Currentpage < contentGroup.Children.Count - 1)
            {
                if (validate(Currentpage))
                {
                    PreviousPage = Currentpage;
                    Currentpage++;
                    await loadPage();
                }
            }
        }

        /// <summary>
        /// picker_Country.BindingContext holds the full route list. It is filtered to the chosen
        /// country, and the result is stored in picker_Department.BindingContext so the department
        /// handler can filter it further. The department list is de-duplicated by department. Any
        /// exception is swallowed, so destination is still cleared.
        /// </summary>
        private void picker_Country_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<RouteVM> original = picker_Country.BindingContext as List<RouteVM>;
            List<RouteVM> newRouter = picker_Department.BindingContext as List<RouteVM>;

            try
            {
                newRouter = original.Where(x => x.Country.Equals(picker_Country.SelectedItem as string)).ToList();
                picker_Department.BindingContext = newRouter;
                picker_Department.ItemsSource = newRouter.Distinct(new RouterVMDepartmentEqualityComparer()).Select(x => x.Department).ToList();
                // The department selection and the city list are reset, so a city from another
                // country cannot stay selected.
                picker_Department.SelectedIndex = -1;
                picker_City.ItemsSource = null;
            }
            catch (System.Exception)
            {

            }
            destination = null;
        }

        /// <summary>
        /// Starts from the country-filtered list in picker_Department.BindingContext and keeps
        /// routes that match both country and department. Cities are not de-duplicated, so each
        /// route gives one entry.
        /// </summary>
        private void picker_Department_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<RouteVM> original = picker_Department.BindingContext as List<RouteVM>;
            List<RouteVM> newRouter = picker_Department.BindingContext as List<RouteVM>;
            try
            {
                newRouter = original.Where(x => x.Country.Equals(picker_Country.SelectedItem as string) && x.Department.Equals(picker_Department.SelectedItem as string)).ToList();
                picker_City.BindingContext = newRouter;
                picker_City.ItemsSource = newRouter.Select(x => x.City).ToList();
                picker_City.SelectedIndex = -1;
                picker_City.SelectedPosition = -1;
            }
            catch (System.Exception)
            {

            }
            destination = null;
        }

        /// <summary>
        /// Takes the first route in the filtered list whose City equals the selected text. If none
        /// matches, Find gives null; if an exception occurs, the catch sets null.
        /// </summary>
        private void picker_City_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<RouteVM> newRouter = picker_City.BindingContext as List<RouteVM>;
            try
            {
                destination = newRouter.Find(x => x.City.Equals(picker_City.SelectedItem as string));
            }
            catch (System.Exception)
            {
                destination = null;
            }
        }

        /// <summary>
        /// Places the order after the user confirms. The order and fare are refreshed, and the
        /// amount left after wallet and points decides the path. A positive remainder inserts the
        /// order, charges the card and converts the order. Zero converts the order through the
        /// wallet path without card data. The button stays disabled for the whole run.
        /// </summary>
        private async void btn_sendOrder_Clicked(object sender, EventArgs e)
        {
            Dictionary<string, string> dataOrder = new Dictionary<string, string>();
            DatabaseManager db = new DatabaseManager();
            NameValueCollection query = new NameValueCollection();
            bool badResponse = false;
            string msgHsah = string.Empty;
            // TotalPay captures the total the user confirmed. After updateOrder recomputes the
            // fare, Total is set back to this value, so the header total sent to the server is the
            // confirmed one.
            var TotalPay = Total;
            string status = string.Empty;
            btn_sendOrder.IsEnabled = false;
            try
            {
                bool doit = await DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("sureWantMakePurchase"), StringExtension.GetResource("ok"), StringExtension.GetResource("cancel"));
                if (doit)
                {
                    initLogs();
                    addLogs(StringExtension.GetResource("updatingOrder"), 0, Color.DarkGray);
                    await updateOrder();
                    Total = TotalPay;
                    if (order != null)
                    {
                        addLogs(StringExtension.GetResource("compilingData"), 10, Color.DarkGray);
                        dataOrder = await getDataOrder();
                        addLogs(StringExtension.GetResource("changingOrderStatus"), 25, Color.DarkGray);

                        // The wallet is applied first. For example, with a total of 50 and a
                        // balance of 20, TotalPay drops to 30; a balance of 60 brings it to 0.
                        if (wallet != null && Sw_useWallet.IsToggled)
                        {
                            if (wallet.Balance >= TotalPay)
                            {
                                TotalPay = 0;
                            }
                            else
                            {
                                TotalPay = TotalPay - wallet.Balance;
                            }
                        }

                        // Points are applied to what the wallet left, using the value refactorize
                        // computed. Continuing the example, points worth 12 leave 18 to charge.
                        if (Sw_usePoints.IsToggled && TotalPay > 0 && points != null)
                        {
                            if (equivalentToPointsUsed >= TotalPay)
                            {
                                TotalPay = 0;
                            }
                            else
                            {
                                TotalPay = TotalPay - equivalentToPointsUsed;
                            }
                        }


                        if (TotalPay > 0)
                        {
                            // The order is recorded with the full Total and the Shipping amount
                            // before any card charge; only the card charge uses the reduced
                            // TotalPay.
                            bool inserted = await Renberen.Api.Checkout.InsertOrder(JsonConvert.SerializeObject(dataOrder), order.OrderId, Shipping.ToString(), AppSettings.User.Email, Function.getIp(), Total.ToString(), order.ShippingDiscount.ToString());
                            if (inserted)
                            {
                                addLogs(StringExtension.GetResource("processingPayment"), 40, Color.DarkGray);
                                query = ProcessPayment(TotalPay);
                                // The gateway response is accepted only when response is "1" and
                                // its hash equals Function.md5 of the pipe-joined orderid, amount,
                                // response, transactionid, avsresponse, cvvresponse and time,
                                // followed by the business POS private key.
                                msgHsah = $"{query["orderid"]}|{query["amount"]}|{query["response"]}|{query["transactionid"]}|{query["avsresponse"]}|{query["cvvresponse"]}|{query["time"]}|{AppSettings.Business.POSPrivateKey}";
                                if (query["response"] == "1" && query["hash"] == Function.md5(msgHsah))
                                {
                                    addLogs(StringExtension.GetResource("sendingMailChangingOrderStatus"), 70, Color.DarkGray);
                                    // Conversion runs only after a verified charge. If it fails,
                                    // status becomes "BadPayment", so the payment-processed
                                    // message is shown in place of a raw error.
                                    var converted = await Renberen.Api.Checkout.convertToOrder(order.OrderId, dataOrder, Total.ToString(), Function.getIp(), AppSettings.Business.MainCurrencySymbol, query);
                                    CheckFunt.sendTransactionToGoogleAnalytics(Total, Shipping, order, order_Detail, wallet, Sw_useWallet.IsToggled, points, Sw_usePoints.IsToggled, equivalentToPointsUsed);
                                    if (converted)
                                    {
                                        addLogs(StringExtension.GetResource("orderShipped"), 100, Color.DarkGray);
                                        await DisplayAlert("", StringExtension.GetResource("orderShipped"), "Ok");
                                        await Navigation.PopAsync();
                                    }
                                    else
                                    {
                                        status = "BadPayment";
                                        addLogs(StringExtension.GetResource("paymentProcessedBut"), 90, Color.Red);
                                        badResponse = true;
                                    }
                                }
                                else
                                {
                                    // On a rejected or unverified charge, a failed attempt is
                                    // merged into the local log and a failure email is sent. When
                                    // Function.canContinue returns false, the session and the
                                    // failure log are destroyed and the app's main page is
                                    // replaced by AccountTabbed.
                                    db.MergeFailedTransaction(new OrdersTransactionsLog
                                    {
                                        BusinessId = AppSettings.BusinessId,
                                        Id = AppSettings.User.Id,
                                        LastTransactionDate = DateTime.Now,
                                        NumFailedTransaction = 1
                                    });
                                    await Renberen.Api.Checkout.SendEmailFailTransaction(order.OrderId, dataOrder, Total.ToString(), Function.getIp(), AppSettings.Business.MainCurrencySymbol, query);
                                    addLogs(query["responsetext"].ToString(), 0, Color.Red);
                                    await DisplayAlert(StringExtension.GetResource("error"), query["responsetext"].ToString(), "Ok");
                                    if (!Function.canContinue())
                                    {
                                        db.destroySession();
                                        db.DestroyFailedTransactionLog();
                                        AppSettings.IsPopModal = false;
                                        Application.Current.MainPage = new AccountTabbed();
                                    }
                                    badResponse = true;
                                }
                            }
                            else { addLogs(StringExtension.GetResource("problemChangingOrderStatus"), 0, Color.Red); badResponse = true; }
                        }
                        else
                        {
                            addLogs(StringExtension.GetResource("sendingMailChangingOrderStatus"), 70, Color.DarkGray);
                            // Nothing is charged on this path, so card-related keys are dropped.
                            // Dictionary.Remove returns false without throwing when getDataOrder
                            // never added a key, which happens when enablePayment was false.
                            dataOrder.Remove("BankCardName");
                            dataOrder.Remove("MemberSince");
                            dataOrder.Remove("PhoneBankUser");
                            dataOrder.Remove("UserNotes");
                            dataOrder.Remove("NumberCard");
                            dataOrder.Remove("NameOwnerCard");
                            dataOrder.Remove("TypeCard");
                            dataOrder.Remove("ExpMont");
                            dataOrder.Remove("Expyear");
                            dataOrder.Remove("AddressBankUser");
                            addLogs(StringExtension.GetResource("sendingMailChangingOrderStatus"), 70, Color.DarkGray);
                            bool converted = await Renberen.Api.Checkout.convertOrderWallet(order.OrderId, dataOrder, Total.ToString(), Function.getIp(), AppSettings.Business.MainCurrencySymbol, Shipping);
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

                    // The log panel stays open after a bad response, so the last red message stays
                    // visible.
                    if (!badResponse)
                    {
                        closeLogs();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions end up here. If a charge had succeeded but conversion failed, the
                // saved payment-processed message is shown instead of the exception text.
                if (status == "BadPayment")
                {
                    addLogs(StringExtension.GetResource("paymentProcessedBut"), 0, Color.Red);
                }
                else
                {
                    addLogs(ex.Message, 0, Color.Red);
                }
            }
            // Reached after both success and handled failure, so the button is usable again unless
            // the page was popped or replaced.
            btn_sendOrder.IsEnabled = true;
        }

        /// <summary>
        /// Updates the status label text and color, and animates progressTransaction to the given
        /// value over 250 ms at a linear rate.
        /// </summary>
        void addLogs(string text, double progress, Color color)
        {
            lbl_Logs.Text = text;
            lbl_Logs.TextColor = color;
            progressTransaction.ProgressTo(progress, 250, Easing.Linear);
        }

        /// <summary>
        /// Opens the terms modally; OnAnotherPage stops the wizard from reinitializing when the
        /// modal closes.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OnAnotherPage = true;
            Navigation.PushModalAsync(new TermsAndConditionsPage() { Title = StringExtension.GetResource("termsAndConditionOnline") });
        }

        private void Sw_DirectionCard_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                txt_CardholdersName.Text = $"{txt_name.Text} {txt_surNames.Text}";
                txt_AddressRegistedByBank.Text = txt_DirectionOne.Text;
            }
            else
            {
                txt_CardholdersName.Text = string.Empty;
                txt_AddressRegistedByBank.Text = string.Empty;
            }
        }

        /// <summary>
        /// Plays a short animation on the close icon and hides the address popup; the icon is
        /// disabled while this runs.
        /// </summary>
        private void ClosePopUp_Tapped(object sender, EventArgs e)
        {
            (sender as Image).IsEnabled = false;
            GeneralViews.Animation(sender as Image, 200);
            Image img = sender as Image;
            contentView_popup.IsVisible = false;
            img.IsEnabled = true;
        }

        /// <summary>
        /// Toggling the wallet or points recomputes the amounts applied and whether the card step
        /// is needed.
        /// </summary>
        private async void Sw_useWallet_Toggled(object sender, ToggledEventArgs e)
        {
            await refactorize();
        }

        private async void Sw_usePoints_Toggled(object sender, ToggledEventArgs e)
        {
            await refactorize();
        }

        /// <summary>
        /// Fills the billing form from a saved address. Country, department and city are set in
        /// that order because each picker's handler rebuilds the next picker's items; a department
        /// or city set before its parent would not be in the list.
        /// </summary>
        private void selectAddressList(UserAddressVM address)
        {
            if (address != null)
            {
                content.BackgroundColor = Color.LightGray;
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
        }

        /// <summary>
        /// On step 0 with the popup hidden, the saved address list is shown; in every other case
        /// the popup is hidden.
        /// </summary>
        private async void Icon_SelectAddress_Clicked(object sender, EventArgs e)
        {
            if (Currentpage == 0 && !contentView_popup.IsVisible)
            {
                await CheckFunt.showAddressList(content_PopUp, contentView_popup, CheckoutFunctions.TypeUserAddress.BILLING);
            }
            else
            {
                contentView_popup.IsVisible = false;
            }
        }

        /// <summary>
        /// Card capture leaves the page, so OnAnotherPage is set. On return, loadPage for step 1
        /// reads the captured number and type from ICardService.
        /// </summary>
        private void Icon_Camera_Clicked(object sender, EventArgs e)
        {
            OnAnotherPage = true;
            if (Currentpage == 1)
            {
                DependencyService.Get<ICardService>().StartCapture();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reloads the order header, and then its lines only when it has an OrderId; the product
        /// rows are cleared either way. Wallet and points are fetched every time, even without an
        /// order.
        /// </summary>
        private async Task loadOrder()
        {
            order = await Cart.getOrderHeader();
            product_Content.Children.Clear();
            if (order != null && !string.IsNullOrEmpty(order.OrderId))
            {
                order_Detail = await Cart.GetOrderDetail(order.OrderId);
                CheckFunt.populateproduct(order_Detail, product_Content, openProduct_Tapped);
            }
            wallet = await Wallet.GetBalance();
            points = await Points.GetPointsUser();
            indicatorOrders.IsRunning = false;
            sl_contentIndicator.IsVisible = false;
        }

        /// <summary>
        /// Fills the summary labels. The subtotal shown is SubTotal − (DiscountAmount +
        /// ShippingDiscount) + TaxAmount rounded to two places; for example, 100 − (10 + 5) + 13
        /// shows 98.00. refactorize then adds the wallet and points lines and settles whether the
        /// card step is needed.
        /// </summary>
        public async Task populateHeaderOrder(OrderVM order)
        {
            lbl_subTotal.Text = $" {AppSettings.Business.MainCurrencySymbol} {Math.Round(((order.SubTotal - (order.DiscountAmount + order.ShippingDiscount)) + order.TaxAmount), 2).ToString("0.00")} ";
            lbl_Shipping.Text = $" {AppSettings.Business.MainCurrencySymbol} {Math.Round(Shipping, 2).ToString("0.00")} ";
            lbl_ShippingDiscount.Text = $" {AppSettings.Business.MainCurrencySymbol} {Math.Round(order.ShippingDiscount, 2).ToString("0.00")} ";
            lbl_Total.Text = $" {AppSettings.Business.MainCurrencySymbol} {Math.Round(Total, 2).ToString("0.00")} ";

            await refactorize();
        }

        /// <summary>
        /// Resets the summary labels to "0.00" without a currency symbol; getFare fills them again
        /// through populateHeaderOrder.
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
        /// Works out what is left to pay in ValueTemp, starting from Total. The wallet is taken off
        /// first; if it covers the whole total, points are switched off and locked. Points are then
        /// converted into whole points and capped at the remaining balance. Whatever is left
        /// decides whether the card step and its fields are enabled.
        /// </summary>
        private async Task refactorize()
        {
            decimal ValueTemp = Total;
            Sw_usePoints.IsEnabled = true;
            Sw_useWallet.IsEnabled = true;
            if (Sw_useWallet.IsToggled && wallet != null)
            {
                lbl_Wallet.Text = $" {AppSettings.Business.MainCurrencySymbol} -{Math.Round(wallet.Balance, 2).ToString("0.00")} ";
                if (wallet.Balance >= Total)
                {
                    Sw_usePoints.IsToggled = false;
                    Sw_usePoints.IsEnabled = false;
                }
                if (wallet.Balance >= ValueTemp)
                {
                    ValueTemp = 0;
                }
                else
                {
                    ValueTemp = ValueTemp - wallet.Balance;
                }
            }
            else
            {
                lbl_Wallet.Text = $"{AppSettings.Business.MainCurrencySymbol} {"0.00"}";
            }

            if (Sw_usePoints.IsToggled && points != null && ValueTemp > 0)
            {
                // Points are the remainder divided by Convertion, truncated to a whole number. For
                // example, 30 at 0.25 gives 120 points worth 30.00. With only 80 remaining, the
                // cap gives 80 points worth 20.00, leaving 10.
                pointsUsed = (int)Math.Truncate(ValueTemp / points.Convertion);
                equivalentToPointsUsed = Math.Round(pointsUsed * points.Convertion, 2);
                if (pointsUsed >= points.Remaining)
                {
                    pointsUsed = points.Remaining;
                    equivalentToPointsUsed = Math.Round(pointsUsed * points.Convertion, 2);
                }

                if (equivalentToPointsUsed >= ValueTemp)
                {
                    ValueTemp = 0;
                }
                else
                {
                    ValueTemp = ValueTemp - equivalentToPointsUsed;

                    if (ValueTemp <= 0)
                    {
                        Sw_useWallet.IsToggled = false;
                        Sw_useWallet.IsEnabled = false;
                    }
                }

                lbl_titlePoints.Text = $"{StringExtension.GetResource("points")} ({pointsUsed})";
                lbl_Points.Text = $" {AppSettings.Business.MainCurrencySymbol} -{equivalentToPointsUsed} ";
            }
            else
            {
                lbl_titlePoints.Text = $"{StringExtension.GetResource("points")}";
                lbl_Points.Text = $"{AppSettings.Business.MainCurrencySymbol} {"0.00"}";
            }


            // enablePayment is true only when an amount is left. It enables the whole card step
            // and each card field, so validate skips step 1 when nothing is charged.
            enablePayment = (ValueTemp <= 0) ? false : true;
            contentGroup.Children[1].IsEnabled = enablePayment;
            Sw_DirectionCard.IsEnabled = enablePayment;
            picker_CardType.IsEnabled = enablePayment;
            picker_ExpirationMonth.IsEnabled = enablePayment;
            picker_ExpirationYear.IsEnabled = enablePayment;
            txt_NumberCard.IsEnabled = enablePayment;
            txt_SecurityCode.IsEnabled = enablePayment;
            txt_CardholdersName.IsEnabled = enablePayment;
            txt_identificationCardholderName.IsEnabled = enablePayment;
            txt_IssuingBank.IsEnabled = enablePayment;
            txt_MemberSince.IsEnabled = enablePayment;
            txt_AddressRegistedByBank.IsEnabled = enablePayment;
            txt_PhoneContactMember.IsEnabled = enablePayment;
            txt_Note.IsEnabled = enablePayment;

            // When a change means a card is now needed while the user is past step 1, they are
            // sent back to step 1 if its fields do not validate; validate also shows the
            // missing-field alert.
            if (Currentpage > 1 && enablePayment && !validate(1))
            {
                PreviousPage = Currentpage;
                Currentpage = 1;
                await loadPage();
            }
        }

        /// <summary>
        /// Converts the selected month and year texts into their codes and asks Function to charge
        /// TotalPay with the card and billing address fields. The caller reads response, hash,
        /// responsetext and the other keys from the returned collection.
        /// </summary>
        private NameValueCollection ProcessPayment(decimal TotalPay)
        {
            var ExpMont = dic_ExpirationMonth[picker_ExpirationMonth.SelectedItem as string];
            var ExpYear = dic_Expirationyear[picker_ExpirationYear.SelectedItem as string];
            return Function.ProcesarPagoCredomatic(order.OrderId, TotalPay, txt_NumberCard.Text, ExpMont, ExpYear, txt_SecurityCode.Text, txt_DirectionOne.Text, txt_DirectionTwo.Text);
        }

        /// <summary>
        /// Builds the key/value payload sent with the order. Card fields are added only when a
        /// charge is needed; expiry month, year, card number and cardholder name are encrypted with
        /// EncryptorRSA using AppSettings.Hash and a key size of 1024. Address, wallet and points
        /// fields are always present, and TypeCard is an empty string when no card is used.
        /// </summary>
        private async Task<Dictionary<string, string>> getDataOrder()
        {
            Dictionary<string, string> dataOrder = new Dictionary<string, string>();

            Location l = await Function.GetLocation();
            string ExpMont = string.Empty;
            string ExpYear = string.Empty;
            string TypeCard = string.Empty;
            if (enablePayment)
            {
                ExpMont = dic_ExpirationMonth[picker_ExpirationMonth.SelectedItem as string];
                ExpYear = dic_Expirationyear[picker_ExpirationYear.SelectedItem as string];
                TypeCard = dic_CardType[picker_CardType.SelectedItem as string];
                dataOrder.Add("ExpMont", EncryptorRSA.encrypter(ExpMont, AppSettings.Hash, 1024));
                dataOrder.Add("Expyear", EncryptorRSA.encrypter(ExpYear, AppSettings.Hash, 1024));
                dataOrder.Add("NumberCard", EncryptorRSA.encrypter(txt_NumberCard.Text, AppSettings.Hash, 1024));
                dataOrder.Add("NameOwnerCard", EncryptorRSA.encrypter(txt_CardholdersName.Text, AppSettings.Hash, 1024));
                dataOrder.Add("BankCardName", txt_IssuingBank.Text);
                dataOrder.Add("MemberSince", txt_MemberSince.Text);
                dataOrder.Add("AddressBankUser", txt_AddressRegistedByBank.Text);
                dataOrder.Add("PhoneBankUser", txt_PhoneContactMember.Text);
                dataOrder.Add("UserNotes", txt_Note.Text);
                dataOrder.Add("IdtBankUser", txt_identificationCardholderName.Text);
            }

            dataOrder.Add("Idt", txt_identification.Text);
            dataOrder.Add("NameUser", txt_name.Text);
            dataOrder.Add("LastName", txt_surNames.Text);
            dataOrder.Add("Line1", txt_DirectionOne.Text);
            dataOrder.Add("Line2", txt_DirectionTwo.Text);
            dataOrder.Add("PhoneUser", txt_ConventionalPhone.Text);
            dataOrder.Add("Country", picker_Country.SelectedItem as string);
            dataOrder.Add("Department", picker_Department.SelectedItem as string);
            dataOrder.Add("City", picker_City.SelectedItem as string);
            dataOrder.Add("TypeCard", TypeCard);
            dataOrder.Add("ReceiveByTheUser", Sw_myOrder.IsToggled.ToString());
            // The null-conditional operator means a failed location lookup still yields ", "
            // instead of throwing.
            dataOrder.Add("hfTransactionOrigin", $"{l?.country_name}, {l?.city} ");
            dataOrder.Add("WalletId", Sw_useWallet.IsToggled ? wallet.WalletId : string.Empty);
            dataOrder.Add("Pointsischeked", Sw_usePoints.IsToggled.ToString());
            dataOrder.Add("PointsAcummulate", this.pointsUsed.ToString());
            dataOrder.Add("AmountPoint", this.equivalentToPointsUsed.ToString());
            return dataOrder;
        }

        /// <summary>
        /// Reloads order, wallet and points, clears the summary, and reprices. getFare then refills
        /// the summary and reruns refactorize with the fresh balances.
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
        /// Fills the three card pickers. Years run from the current year Y through Y + 10
        /// inclusive, which is eleven entries. The dictionary keys become the picker items, so the
        /// selected text can later be looked up to get its code.
        /// </summary>
        private void populateData()
        {
            dic_Expirationyear = new Dictionary<string, string>();
            int start = DateTime.Now.Year;
            int end = start + 10;
            for (int i = start; i <= end; i++)
            {
                dic_Expirationyear.Add(i.ToString(), i.ToString());
            }
            picker_ExpirationYear.ItemsSource = dic_Expirationyear.Select(x => x.Key).ToList();

            dic_ExpirationMonth = new Dictionary<string, string>()
            {
                { StringExtension.GetResource("january"), "01" },
                { StringExtension.GetResource("february"), "02" },
                { StringExtension.GetResource("march"), "03" },
                { StringExtension.GetResource("april"), "04" },
                { StringExtension.GetResource("may"), "05" },
                { StringExtension.GetResource("june"), "06" },
                { StringExtension.GetResource("july"), "07" },
                { StringExtension.GetResource("august"), "08" },
                { StringExtension.GetResource("september"), "09" },
                { StringExtension.GetResource("october"), "10" },
                { StringExtension.GetResource("november"), "11" },
                { StringExtension.GetResource("december"), "12" },
            };
            picker_ExpirationMonth.ItemsSource = dic_ExpirationMonth.Select(x => x.Key).ToList();
            dic_CardType = new Dictionary<string, string>()
            {
                { "Visa", "1" },
                { "Master Card", "2" },
                { "American Express", "3" },
                { "Diners Club", "4" },
                { "Discover", "5" },
                { "JCB", "6" }
            };
            picker_CardType.ItemsSource = dic_CardType.Select(x => x.Key).ToList();

        }

        /// <summary>
        /// Shows the step at Currentpage. Buttons are updated first, then the previous step is
        /// animated out, the dots are switched, and the current step is faded in and the scroll
        /// reset to the top. Steps 1 and 2 show the wallet and points offers and reprice through
        /// getFare, which needs the destination that step 0 validated.
        /// </summary>
        private async Task loadPage()
        {
            Function.showLoading(true, "pleaseWait", true);
            actionButtons();
            unloadPage();
            selectDot();
            StackLayout stackLayout = contentGroup.Children[Currentpage] as StackLayout;
            stackLayout.FadeTo(1, 150, Easing.BounceIn);
            stackLayout.TranslateTo(0, 0, 250, Easing.BounceIn);
            scroll_content.ScrollToAsync(0, 0, false);
            stackLayout.IsVisible = true;
            switch (Currentpage)
            {
                case 0:
                    IsEnableBtnSendOrder = false;
                    content_Wallet.IsVisible = false;
                    content_Points.IsVisible = false;
                    break;
                case 1:
                    showWalletAndPoints();
                    if (!IsBack)
                    {
                        // The ?? operator keeps the typed value when the card service returns
                        // null, so a step reached without a capture does not wipe the fields.
                        txt_NumberCard.Text = DependencyService.Get<ICardService>().GetCardNumber() ?? txt_NumberCard.Text;
                        picker_CardType.SelectedItem = DependencyService.Get<ICardService>().GetCardType() ?? picker_CardType.SelectedItem;
                    }
                    await getFare();
                    break;
                case 2:
                    showWalletAndPoints();
                    clearHeaderOrder();
                    await getFare();
                    break;
                default:
                    break;
            }
            Function.showLoading(false, "", true);
        }

        /// <summary>
        /// Offers the wallet and points only when their amounts are positive. Otherwise the section
        /// is hidden and the switch is forced off; a change of state raises Toggled, which reruns
        /// refactorize.
        /// </summary>
        public void showWalletAndPoints()
        {
            if (wallet != null && wallet.Balance > 0)
            {
                lbl_AmountWallet.Text = string.Format(StringExtension.GetResource("questionWantToUseWallet"), $"{AppSettings.Business.MainCurrencySymbol} {wallet.Balance}");
                content_Wallet.IsVisible = true;
            }
            else
            {
                content_Wallet.IsVisible = false;
                Sw_useWallet.IsToggled = false;
            }

            if (points != null && points.Remaining > 0)
            {
                // The points offer shows the remaining count and its currency value, Remaining ×
                // Convertion rounded to two places; for example, 200 points at 0.05 show 10.
                lbl_AmountPoints.Text = string.Format(StringExtension.GetResource("questionWantToUsePoints"), points.Remaining, $"{AppSettings.Business.MainCurrencySymbol} {Math.Round((points.Remaining * points.Convertion), 2)}");
                content_Points.IsVisible = true;
            }
            else
            {
                content_Points.IsVisible = false;
                Sw_usePoints.IsToggled = false;
            }
        }

        /// <summary>
        /// Prices the order for the chosen destination through CheckFunt. On success Total,
        /// Shipping and fare are replaced, the summary is redrawn and sending is enabled. A null
        /// result or one carrying an exception leaves the old amounts in place and disables
        /// sending.
        /// </summary>
        private async Task getFare()
        {
            var result = await CheckFunt.getFare(destination.DestinationId, order, order_Detail, Total);
            if (result != null && result.Exception == null)
            {
                Total = result.Total;
                Shipping = result.Shipping;
                fare = result.fare;
                await populateHeaderOrder(order);
                IsEnableBtnSendOrder = true;
            }
            else
            {
                IsEnableBtnSendOrder = false;
            }
        }

        /// <summary>
        /// Loads all routes into the country picker, with countries listed once each and none
        /// selected; department and city stay empty until a country is picked.
        /// </summary>
        private async Task loadRoute()
        {
            route = await Routes.GetRoute();

            if (route != null)
            {
                picker_Country.BindingContext = route;
                picker_Country.ItemsSource = route.Distinct(new RouterVMCountryEqualityComparer()).Select(x => x.Country).ToList();
                picker_Country.SelectedIndex = -1;
            }
            picker_Department.ItemsSource = null;
            picker_City.ItemsSource = null;
        }

        /// <summary>
        /// Checks the fields of one step and shows a warning for the first problem found. Step 0
        /// needs the contact fields, all three location pickers and a resolved destination. Step 1
        /// is checked only while its page is enabled. Step 2 always passes. A back move passes at
        /// once, and any exception leaves the current result in place.
        /// </summary>
        private bool validate(int pageIndex)
        {
            bool valid = false;
            int year = 0;
            int month = 0;
            try
            {
                if (!IsBack)
                {
                    switch (pageIndex)
                    {
                        case 0:
                            if (string.IsNullOrEmpty(txt_name.Text?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("name")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty(txt_surNames.Text?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("surNames")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty(txt_identification.Text?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("identification")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty(txt_DirectionOne.Text?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("address1")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty(txt_ConventionalPhone.Text?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("conventionalPhone")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty((picker_Country.SelectedItem as string)?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("country")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty((picker_Department.SelectedItem as string)?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("department")), "Ok");
                                return false;
                            }
                            else if (string.IsNullOrEmpty((picker_City.SelectedItem as string)?.Trim()))
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("city")), "Ok");
                                return false;
                            }
                            else if (destination == null)
                            {
                                DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("Uncertaindestiny"), "Ok");
                                return false;
                            }
                            else
                            {
                                valid = true;
                            }
                            break;
                        case 1:
                            if (contentGroup.Children[pageIndex].IsEnabled)
                            {
                                if (picker_CardType.SelectedIndex < 0)
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("cartType")), "Ok");
                                    return false;
                                }
                                else if (picker_ExpirationMonth.SelectedIndex < 0)
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("expirationDate")), "Ok");
                                    return false;
                                }
                                else if (picker_ExpirationYear.SelectedIndex < 0)
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("expirationYear")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_NumberCard.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("cardNumber")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_SecurityCode.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("securityCode")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_CardholdersName.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("cardholderName")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_identificationCardholderName.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("identification")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_IssuingBank.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("cardIssuingBank")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_MemberSince.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("memberSince")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_AddressRegistedByBank.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("addressRegisteredIssuingBank")), "Ok");
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(txt_PhoneContactMember.Text?.Trim()))
                                {
                                    DisplayAlert(StringExtension.GetResource("warning"), string.Format(StringExtension.GetResource("emptyField"), StringExtension.GetResource("cardholderContactBank")), "Ok");
                                    return false;
                                }
                                else
                                {
                                    valid = true;
                                }
                            }
                            else
                            {
                                return true;
                            }
                            break;
                        case 2:
                            valid = true;
                            break;
                        default:
                            break;
                    }

                    // Steps 0 and 1 return early on each failure, so this general alert is only
                    // reached for an index outside 0–2.
                    if (!valid)
                    {
                        DisplayAlert(StringExtension.GetResource("warning"), StringExtension.GetResource("allFields"), "Ok");
                    }

                    // The expiry check compares the month only while the chosen year is not after
                    // the current one. For example, in month 6 of the current year, month 05 is
                    // rejected as expired and 06 passes.
                    if (valid && pageIndex == 1)
                    {
                        int.TryParse(dic_Expirationyear[picker_ExpirationYear.SelectedItem.ToString()], out year);
                        int.TryParse(dic_ExpirationMonth[picker_ExpirationMonth.SelectedItem.ToString()], out month);

                        if (year <= DateTime.Now.Year)
                        {
                            if (month < DateTime.Now.Month)
                            {
                                DisplayAlert(StringExtension.GetResource("error"), StringExtension.GetResource("CardExpired"), "Ok");
                                valid = false;
                            }
                        }
                    }
                }
                else
                {
                    valid = true;
                }


            }
            catch (Exception)
            {

            }
            return valid;
        }

        /// <summary>
        /// Brightens the current step's dot and dims the previous one. Nothing changes when both
        /// indexes are the same, as on the first load.
        /// </summary>
        private void selectDot()
        {
            if (Currentpage != PreviousPage)
            {
                Image dotCurrent = content_Dots.Children[Currentpage] as Image;
                Image dotPrevious = content_Dots.Children[PreviousPage] as Image;
                dotCurrent.Opacity = 1;
                dotPrevious.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Creates one dot per step and stores its index in BindingContext; every dot except the
        /// current step's starts at half opacity.
        /// </summary>
        private void createDotIndicators()
        {
            content_Dots.Children.Clear();
            for (int i = 0; i < contentGroup.Children.Count; i++)
            {
                Image dotIndicator = new Image();
                dotIndicator.BindingContext = i;
                dotIndicator.Source = EmbeddedImage.getImageSource("pointSelected.png");
                dotIndicator.HorizontalOptions = LayoutOptions.Center;
                dotIndicator.HeightRequest = 10;
                dotIndicator.WidthRequest = 10;
                if (Currentpage != i)
                {
                    dotIndicator.Opacity = 0.5;
                }
                content_Dots.Children.Add(dotIndicator);
            }
        }

        /// <summary>
        /// Back is shown only after step 0, and Next only before the last step, which uses the
        /// send-order button.
        /// </summary>
        private void actionButtons()
        {
            if (Currentpage > 0)
            {
                lblBack.Text = $"{StringExtension.GetResource("back")}";
                stBack.IsVisible = true;
            }
            else
            {
                stBack.IsVisible = false;
            }
            if (Currentpage < contentGroup.Children.Count - 1)
            {
                stNext.IsVisible = true;
            }
            else
            {
                stNext.IsVisible = false;
            }
        }

        /// <summary>
        /// Slides the previous step left by the width of the main page while fading it out; its
        /// IsVisible is left unchanged.
        /// </summary>
        private void unloadPage()
        {
            StackLayout stackLayout = contentGroup.Children[PreviousPage] as StackLayout;
            stackLayout.FadeTo(0, 150, Easing.BounceOut);
            stackLayout.TranslateTo(-1 * Application.Current.MainPage.Width, 0, 250, Easing.BounceOut);
        }


        #endregion

    }

}

/*
 * Runs a two-step checkout wizard whose steps are the StackLayout children of contentGroup, with
 * Currentpage and PreviousPage driving which step is animated in or out and which dot indicator is
 * lit. Step 0 collects identification and address data, where the country, department and city
 * pickers narrow the route list from Routes.GetRoute down to one destination row. Moving forward
 * to step 1 asks CheckoutFunctions for a fare to that destination, then shows subtotal, shipping
 * and total and enables sending. Sending serializes the form fields to JSON with the device
 * location and posts them through Checkout.insertShippingOrder. The OnAnotherPage flag makes the
 * appearance after returning from a product page reload only the order and the current step.
 */
using Acr.UserDialogs;
using AppResources.Extensions;
using ECommerce.CustomControl;
using ECommerce.Extensions;
using ECommerce.View.ProductDetail;
using ECommerce.View.ProductsComboTabbed;
using FFImageLoading.Forms;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Checkout.ShippingOrder
{
    public partial class ShippingOrderPage : ContentPage
    {
        /// <summary>
        /// Index into contentGroup.Children of the step on screen; 0 is the address form and 1 is
        /// the fare summary, as the switch in loadPage shows.
        /// </summary>
        int Currentpage;
        /// <summary>
        /// Step shown before the last move, which unloadPage animates out and selectDot dims; both
        /// indexes start at 0, so the first loadPage unloads and loads the same step.
        /// </summary>
        int PreviousPage;
        /// <summary>
        /// Order header fetched again on every appearance; its OrderId and ShippingDiscount are
        /// sent with the shipping order.
        /// </summary>
        OrderVM order;
        List<OrderDetailVM> order_Detail;
        List<RouteVM> route;
        /// <summary>
        /// Route row matched by the selected city; it is reset whenever the country or department
        /// changes, step 0 validation requires it, and getFare reads its DestinationId.
        /// </summary>
        RouteVM destination;
        /// <summary>
        /// Fare list from the last fare lookup that succeeded; a failed lookup leaves the earlier
        /// value in place.
        /// </summary>
        List<FareVM> fare;
        decimal _shipping;
        public decimal Shipping
        {
            get
            {
                return _shipping;
            }
            set
            {
                _shipping = value;
                OnPropertyChanged(nameof(Shipping));
            }
        }
        decimal _total;
        /// <summary>
        /// getFare passes the current value into the fare lookup and then replaces it with the
        /// returned total.
        /// </summary>
        public decimal Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        bool _isEnableBtnSendOrder;
        /// <summary>
        /// Stays false on step 0 and after a failed fare lookup; only a successful getFare sets it
        /// true.
        /// </summary>
        public bool IsEnableBtnSendOrder
        {
            get
            {
                return _isEnableBtnSendOrder;
            }
            set
            {
                _isEnableBtnSendOrder = value;
                OnPropertyChanged(nameof(IsEnableBtnSendOrder));
            }
        }
        /// <summary>
        /// Helper built with this page; it fills the product list, looks up fares and raises
        /// SelectedAddressList_Event when a saved address is picked.
        /// </summary>
        CheckoutFunctions CheckFunt;

        /// <summary>
        /// Direction of the last navigation tap; while true, validate accepts any step without
        /// checks.
        /// </summary>
        public bool IsBack { get; private set; }
        /// <summary>
        /// Set before pushing a product page so that the next OnAppearing skips rebuilding the dots
        /// and reloading routes, which would reset the pickers.
        /// </summary>
        public bool OnAnotherPage { get; private set; }

        public ShippingOrderPage()
        {
            // Binding to the page itself before the XAML loads lets the Shipping, Total and
            // IsEnableBtnSendOrder bindings resolve against these properties.
            BindingContext = this;
            InitializeComponent();

            /* Tap de actionButton*/
            var tap = new TapGestureRecognizer();
            tap.Tapped += stBack_Tapped;
            stBack.GestureRecognizers.Add(tap);

            // A separate recognizer is created so the next button gets only its own handler.
            tap = new TapGestureRecognizer();
            tap.Tapped += stNext_Tapped;
            stNext.GestureRecognizers.Add(tap);
            
            CheckFunt = new CheckoutFunctions(this);
            // A saved address chosen in the popup list is copied into the form by
            // selectAddressList.
            CheckFunt.SelectedAddressList_Event += selectAddressList;
        }

        /// <summary>
        /// A full appearance builds the dots, loads the order, shows the current step and fills the
        /// country picker. A return from a product page reloads only the order and re-shows the
        /// step; on step 1 that fetches the fare again.
        /// </summary>
        protected override async void OnAppearing()
        {
            Renberen.Function.showLoading(true, "pleaseWait");
            if (!OnAnotherPage)
            {
                base.OnAppearing();
                // Dots must exist before loadPage, because selectDot indexes content_Dots by step
                // number.
                createDotIndicators();
                /* Load Order */
                await loadOrder();
                loadPage();
                // Routes are loaded after the step is shown, so the pickers fill in while the form
                // is already visible.
                await loadRoute();
            }
            else
            {
                await loadOrder();
                loadPage();
            }
            // Cleared so that any later appearance not caused by a product tap does the full
            // reload again.
            OnAnotherPage = false;

            // On step 0 the saved-address popup opens on every appearance, including returns from
            // a product page.
            if (Currentpage == 0)
                await CheckFunt.showAddressList(content_PopUp, contentView_popup, CheckoutFunctions.TypeUserAddress.SHIPPING);

            contentGroup.IsVisible = true;
            Renberen.Function.showLoading(false);
        }

        /// <summary>
        /// The tapped view's BindingContext is the OrderDetailVM row bound by populateproduct.
        /// "COMBO" opens the combo page, and "PRODUCT" or any other type opens the product detail
        /// page. The push is not awaited.
        /// </summary>
        private void openProduct_Tapped(object sender, EventArgs e)
        {
            var data = (sender as Xamarin.Forms.View).BindingContext as OrderDetailVM;
            OnAnotherPage = true;
            switch (data.ProductType)
            {
                case "COMBO":
                    Navigation.PushAsync(new ProductsComboTabbedPage(data.IdReference));
                    break;
                case "PRODUCT":
                    Navigation.PushAsync(new ProductDetailPage(data.IdReference));
                    break;
                default:
                    Navigation.PushAsync(new ProductDetailPage(data.IdReference));
                    break;
            }
        }

        #region Action Buttons

        /// <summary>
        /// On step 0 this leaves the page. Otherwise it moves one step back; validate always passes
        /// because IsBack is set first.
        /// </summary>
        void stBack_Tapped(object sender, EventArgs e)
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
                        loadPage();
                    }
                }
                else
                    Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Moves forward only if a later step exists and the current step validates with IsBack
        /// cleared.
        /// </summary>
        void stNext_Tapped(object sender, EventArgs e)
        {
            IsBack = false;
            if (Currentpage < contentGroup.Children.Count - 1)
            {
                if (validate(Currentpage))
                {
                    PreviousPage = Currentpage;
                    Currentpage++;
                    loadPage();
                }
            }
        }

        #endregion

        #region SelectedIndexChanged

        /// <summary>
        /// Filters the full route list held in this picker's BindingContext by country, keeps the
        /// matching rows as the department picker's BindingContext, and lists each department once.
        /// With rows (A,X,1), (A,X,2), (A,Y,3), (B,Z,4), choosing A gives departments X and Y. If
        /// the bound list is null, the exception is swallowed and the pickers keep their state.
        /// </summary>
        private void picker_Country_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<RouteVM> route = picker_Country.BindingContext as List<RouteVM>;
            List<RouteVM> route2 = picker_Department.BindingContext as List<RouteVM>;
            try
            {
                route2 = route.Where(x => x.Country.Equals(picker_Country.SelectedItem as string)).ToList();
                picker_Department.BindingContext = route2;
                picker_Department.ItemsSource = route2.Distinct(new RouterVMDepartmentEqualityComparer()).Select(x => x.Department).ToList();
                picker_City.ItemsSource = null;
            }
            catch (Exception ex)
            {
            }
            // The destination is dropped on any country change, so validation fails until a city
            // is picked again.
            destination = null;
        }

        /// <summary>
        /// Narrows the country's rows to the chosen department and lists their cities without
        /// deduplication. The matching rows become the city picker's BindingContext for
        /// picker_City_SelectedIndexChanged.
        /// </summary>
        private void picker_Department_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<RouteVM> route = picker_Department.BindingContext as List<RouteVM>;
            try
            {
                route = route.Where(x => x.Country.Equals(picker_Country.SelectedItem as string)
                            && x.Department.Equals(picker_Department.SelectedItem as string)).ToList();
                picker_City.BindingContext = route;
                picker_City.ItemsSource = route.Select(x => x.City).ToList();
            }
            catch (Exception)
            {

            }
            destination = null;
        }

        /// <summary>
        /// Takes the first row in the department's rows whose City equals the selection. A
        /// selection with no match, such as a null one, leaves destination null.
        /// </summary>
        private void picker_City_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<RouteVM> route = picker_City.BindingContext as List<RouteVM>;
            try
            {
                destination = route.Find(x => x.City.Equals(picker_City.SelectedItem as string));
            }
            catch (Exception ex)
            {
                destination = null;
            }
        }

        #endregion

        /// <summary>
        /// The button stays disabled until the dialog, the location lookup and the post finish, and
        /// is re-enabled on every path. If no location is obtained, nothing is posted and result
        /// stays false, so the error alert is shown.
        /// </summary>
        private async void btn_sendOrder_Clicked(object sender, EventArgs e)
        {
            Dictionary<string, string> dataOrder = new Dictionary<string, string>();
            Location loc = null;
            bool result = false;
            btn_sendOrder.IsEnabled = false;
            if (await DisplayAlert($"{"warning".GetResource()}", $"{"areYouSureYouWantContinue".GetResource()}", $"{"ok".GetResource()}", $"{"cancel".GetResource()}"))
            {
                loc = await Renberen.Function.GetLocation();
                
                if (loc != null)
                {
                    // The dictionary keys are the field names serialized into the JSON payload;
                    // blank optional fields are added as they are.
                    dataOrder.Add("Idt", txt_identification.Text);
                    dataOrder.Add("NameUser", txt_name.Text);
                    dataOrder.Add("LastName", txt_surNames.Text);
                    dataOrder.Add("Line1", txt_DirectionOne.Text);
                    dataOrder.Add("Line2", txt_DirectionTwo.Text);
                    dataOrder.Add("PhoneUser", txt_ConventionalPhone.Text);

                    dataOrder.Add("Country", picker_Country.SelectedItem as string);
                    dataOrder.Add("Department", picker_Department.SelectedItem as string);
                    dataOrder.Add("City", picker_City.SelectedItem as string);
                    dataOrder.Add("ReceiveByTheUser", Sw_myOrder.IsToggled.ToString());
                    // Example origin value: country "X" and city "Y" give "X, Y " with a trailing
                    // space.
                    dataOrder.Add("hfTransactionOrigin", string.Format("{0}, {1} ", loc.country_name, loc.city));
                    result = await Renberen.Api.Checkout.insertShippingOrder(JsonConvert.SerializeObject(dataOrder), order.OrderId,
                                Shipping.ToString(),
                                AppSettings.User.Email,
                                Function.getIp(),
                                Total.ToString(),
                                order.ShippingDiscount.ToString()
                                );
                }
                // On success the page pops back; on failure the form stays filled so the user can
                // retry.
                if (result)
                {
                    await DisplayAlert("", $"{"orderShipped".GetResource()}", "Ok");
                    await Navigation.PopAsync();
                }
                else
                    await DisplayAlert($"{"error".GetResource()}", $"{"errorProcess".GetResource()}", "Ok");
            }
            btn_sendOrder.IsEnabled = true;
        }

        /// <summary>
        /// Copies a saved address into the form. The pickers are set country first, then
        /// department, then city, because each assignment fires its SelectedIndexChanged handler,
        /// which refills the next picker's list. A value that is absent from the current list
        /// leaves that picker unselected.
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
                txt_ConventionalPhone.Text = address.Phone;
                picker_Country.SelectedItem = address.Country;
                picker_Department.SelectedItem = address.StateDepartment;
                picker_City.SelectedItem = address.TownCity;
                contentView_popup.IsVisible = false;
            }
        }

        #region Async Methods and Visual Update

        /// <summary>
        /// The icon opens the address list only on step 0 while the popup is hidden; in every other
        /// case it hides the popup.
        /// </summary>
        private async void Icon_SelectAddress_Clicked(object sender, EventArgs e)
        {
            if (Currentpage == 0 && !contentView_popup.IsVisible)
                await CheckFunt.showAddressList(content_PopUp, contentView_popup, CheckoutFunctions.TypeUserAddress.SHIPPING);
            else
                contentView_popup.IsVisible = false;
        }

        /// <summary>
        /// Clears the product list before refetching so repeated appearances do not duplicate rows.
        /// Without a non-empty OrderId no detail is fetched and order_Detail keeps its previous
        /// value. The loading indicator is hidden either way.
        /// </summary>
        async Task loadOrder()
        {
            order = await Cart.getOrderHeader();

            product_Content.Children.Clear();
            
            if (order != null && order.OrderId != null && !string.IsNullOrEmpty(order.OrderId))
            {
                order_Detail = await Cart.GetOrderDetail(order.OrderId);
                
                CheckFunt.populateproduct(order_Detail, product_Content, openProduct_Tapped);
            }
            indicatorOrders.IsRunning = false;
            sl_contentIndicator.IsVisible = false;
            
        }

        /// <summary>
        /// The subtotal label already subtracts both discounts and adds tax: SubTotal 100,
        /// DiscountAmount 10, ShippingDiscount 5 and TaxAmount 12 show 97.00. Shipping and Total
        /// come from the page properties set by getFare, not from the order.
        /// </summary>
        public void populateHeaderOrder(OrderVM order)
        {
            lbl_subTotal.Text = string.Format(" {0} {1} ", AppSettings.Business.MainCurrencySymbol,
                                Math.Round((order.SubTotal - (order.DiscountAmount + order.ShippingDiscount) + order.TaxAmount), 2).ToString("0.00"));
            lbl_Shipping.Text = string.Format(" {0} {1} ", AppSettings.Business.MainCurrencySymbol,
                                Math.Round(Shipping, 2).ToString("0.00"));
            lbl_ShippingDiscount.Text = string.Format(" {0} {1} ", AppSettings.Business.MainCurrencySymbol,
                                Math.Round(order.ShippingDiscount, 2).ToString("0.00"));
            lbl_Total.Text = string.Format(" {0} {1} ", AppSettings.Business.MainCurrencySymbol,
                                Math.Round(Total, 2).ToString("0.00"));
        }

        /// <summary>
        /// Placeholder values without a currency symbol, shown while a new fare is being fetched.
        /// </summary>
        public void clearHeaderOrder()
        {
            lbl_subTotal.Text = "0";
            lbl_Shipping.Text = "0";
            lbl_ShippingDiscount.Text = "0";
            lbl_Total.Text = "0";
        }
        
        /// <summary>
        /// Updates the buttons, animates the previous step out, moves the lit dot and animates the
        /// current step in. None of the animations or the scroll reset is awaited. Step 1 starts
        /// getFare without waiting, so the labels read 0 until the fare arrives.
        /// </summary>
        void loadPage()
        {
            actionButtons();
            unloadPage();
            selectDot();
            // Each child of contentGroup is cast to StackLayout, so steps must be StackLayouts.
            StackLayout page = contentGroup.Children[Currentpage] as StackLayout;
            page.FadeTo(1, 150, Easing.BounceIn);
            page.TranslateTo(0, 0, 250, Easing.BounceIn);
            page.IsVisible = true;
            scroll_content.ScrollToAsync(0, 0, false);

            switch (Currentpage)
            {
                case 0:
                    IsEnableBtnSendOrder = false;
                    break;
                case 1:
                    clearHeaderOrder();
                    getFare();
                    break;
            }
        }

        /// <summary>
        /// Forward navigation to step 1 passes validation only with destination set. The fields and
        /// the send button change only when a fare is returned without an Exception.
        /// </summary>
        async Task getFare()
        {
            CheckoutFare fare = await CheckFunt.getFare(destination.DestinationId, order, order_Detail, Total);
            if (fare != null && fare.Exception == null)
            {
                Total = fare.Total;
                Shipping = fare.Shipping;
                this.fare = fare.fare;
                populateHeaderOrder(order);
                IsEnableBtnSendOrder = true;
            }
            else
                IsEnableBtnSendOrder = false;
        }

        /// <summary>
        /// Countries are listed once each through the country comparer. The department and city
        /// pickers are emptied even when no route list is returned.
        /// </summary>
        async Task loadRoute()
        {
            route = await Routes.GetRoute();
            if (route != null)
            {
                picker_Country.BindingContext = route;
                picker_Country.ItemsSource = route.Distinct(new RouterVMCountryEqualityComparer()).Select(x => x.Country).ToList();                
            }
            picker_Department.ItemsSource = null;
            picker_City.ItemsSource = null;
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first empty one, showing a warning named
        /// after it (unawaited). The second address line is not checked. Step 1 and any backward
        /// move always pass, and any exception yields false.
        /// </summary>
        bool validate(int op)
        {
            bool valid = false;
            try
            {
                if (!IsBack)
                {
                    switch (op)
                    {
                        case 0:
                            if (string.IsNullOrEmpty(txt_identification.Text?.Trim()))
                            {
                                // The "emptyField" resource is used as a format string with the
                                // field's localized name as argument {0}.
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "identification".GetResource()), "Ok");
                                return false;
                            }
                            if (string.IsNullOrEmpty(txt_name.Text?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "name".GetResource()), "Ok");
                                return false;
                            }
                            if (string.IsNullOrEmpty(txt_surNames.Text?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "surNames".GetResource()), "Ok");
                                return false;
                            }
                            if (string.IsNullOrEmpty(txt_DirectionOne.Text?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "address1".GetResource()), "Ok");
                                return false;
                            }
                            if (string.IsNullOrEmpty(txt_ConventionalPhone.Text?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "conventionalPhone".GetResource()), "Ok");
                                return false;
                            }          
                            if(string.IsNullOrEmpty((picker_Country.SelectedItem as string)?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "country".GetResource()), "Ok");
                                return false;
                            }
                            if (string.IsNullOrEmpty((picker_Department.SelectedItem as string)?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "department".GetResource()), "Ok");
                                return false;
                            }
                            if (string.IsNullOrEmpty((picker_City.SelectedItem as string)?.Trim()))
                            {
                                DisplayAlert($"{"warning".GetResource()}", string.Format($"{"emptyField".GetResource()}", "city".GetResource()), "Ok");
                                return false;
                            }
                            // The picker texts can all be filled while no route row matched, for
                            // example after a city was set that is not in the department's rows.
                            if (destination == null)
                            {
                                DisplayAlert($"{"warning".GetResource()}", $"{"Uncertaindestiny".GetResource()}", "Ok");
                                return false;
                            }
                            valid = true;
                            break;
                        case 1:
                            valid = true;
                            break;
                    }
                }
                else
                    valid = true;
            }
            catch(Exception ex)
            {

            }
                       
            return valid;
        }

        /// <summary>
        /// Does nothing when both indexes are equal, as on first load. Going from step 0 to 1
        /// brightens dot 1 and dims dot 0 to 0.5.
        /// </summary>
        void selectDot()
        {
            if(Currentpage != PreviousPage)
            {
                Image dot = content_Dots.Children[Currentpage] as Image;
                Image previousDot = content_Dots.Children[PreviousPage] as Image;
                dot.Opacity = 1;
                previousDot.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Builds one dot per step; only the current step's dot is at full opacity, and each dot's
        /// BindingContext holds its step index.
        /// </summary>
        void createDotIndicators()
        {
            content_Dots.Children.Clear();
            for (int i = 0; i < contentGroup.Children.Count; i++)
            {
                Image dot = new Image();
                dot.BindingContext = i;
                dot.Source = EmbeddedImage.getImageSource("pointSelected.png");
                dot.HorizontalOptions = LayoutOptions.Center;
                dot.HeightRequest = 10;
                dot.WidthRequest = 10;
                if (Currentpage != i)
                    dot.Opacity = 0.5;
                content_Dots.Children.Add(dot);
            }
        }

        /// <summary>
        /// Back is hidden on the first step and Next on the last, matching the bounds that the tap
        /// handlers check.
        /// </summary>
        void actionButtons()
        {
            /* Back Button */
            if (Currentpage > 0)
            {
                lblBack.Text = AppResources.Extensions.Resources.GetString("back");
                stBack.IsVisible = true;
            }
            else
                stBack.IsVisible = false;
            /* Next Button */
            if (Currentpage < contentGroup.Children.Count - 1)
                stNext.IsVisible = true;
            else
                stNext.IsVisible = false;
        }

        /// <summary>
        /// Fades the previous step out and slides it left by the main page's width. Its IsVisible
        /// is left true; only its opacity and position change.
        /// </summary>
        void unloadPage()
        {
            StackLayout page = contentGroup.Children[PreviousPage] as StackLayout;
            page.FadeTo(0, 150, Easing.BounceOut);
            page.TranslateTo(-1 * Xamarin.Forms.Application.Current.MainPage.Width, 0, 250, Easing.BounceOut);
        }       

        #endregion
    }
}

/*
 * Builds the checkout page's pieces: the shipping fare and order total, the analytics transaction,
 * the product summary cards and the address picker popup. getFare looks up the destination's route
 * type and fare bands and returns a CheckoutFare instead of throwing.
 * sendTransactionToGoogleAnalytics turns the order, wallet and points into micro-unit transaction
 * lines. populateproduct and showAddressList rebuild caller-owned layouts from scratch on each
 * call. Taps on their rows either navigate with the page held in the constructor or raise
 * SelectedAddressList_Event. Two comparers let RouteVM lists be grouped or de-duplicated by
 * country or by department.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Renberen.Api;
using Renberen.Entidades;
using FFImageLoading.Forms;
using Xamarin.Forms;
using AppResources.Extensions;
using ECommerce.Model;
using ECommerce.View.ProductsComboTabbed;
using ECommerce.View.ProductDetail;
using Newtonsoft.Json;
using ECommerce.CustomControl;
using ECommerce.Extensions;

namespace ECommerce.View.Checkout
{
    public class CheckoutFunctions
    {
        /// <summary>
        /// Page whose Navigation stack receives the product pages that the default tap handler
        /// opens.
        /// </summary>
        private ContentPage context;
        
        public CheckoutFunctions(ContentPage context)
        {
            this.context = context;
        }

        /// <summary>
        /// Any exception from the route lookups is caught and stored in the result, so callers must
        /// check Exception before trusting Total and Shipping, which then stay at 0.
        /// </summary>
        public async Task<CheckoutFare> getFare(string idDestination, OrderVM order, List<OrderDetailVM> order_Detail, decimal Total)
        {
            CheckoutFare rt = new CheckoutFare();
            decimal? weigthByOrder = 0;
            decimal min = 0;
            string destin = string.Empty;
            List<FareVM> fare;//Control de envios
            try
            {
                // The route type decides which value is matched against the fare bands: "Monto"
                // matches the order amount, and any other value matches the total weight.
                destin = await Routes.GetRouteType(idDestination);


                // The total is rebuilt from the order's own fields: subtotal minus item and
                // shipping discounts, plus tax.
                Total = order.SubTotal - (order.DiscountAmount + order.ShippingDiscount) + order.TaxAmount;

                //Controla los envios
                fare = await Routes.GetRouteByDestination(idDestination);

                decimal Shipping = 0;
                if (fare != null)
                {
                    // The bands only work in ascending FareRate order, because each band runs from
                    // the previous rate (exclusive) up to its own rate (inclusive).
                    fare = fare.OrderBy(x => x.FareRate).ToList();
                    if (destin.Equals("Monto"))
                    {
                        foreach (FareVM w in fare)
                        {
                            // Example: rates 50 and 100 with amounts 5 and 8, and total 75. The
                            // band (0,50] fails, so min becomes 50; the band (50,100] matches,
                            // giving Total 83 and Shipping 8. A total above the highest rate, or a
                            // total of 0 or less, matches no band and adds no shipping.
                            if (Total > min && Total <= w.FareRate)
                            {
                                Total = Total + w.FareAmount;
                                Shipping = w.FareAmount;
                                break;
                            }
                            min = w.FareRate;
                        }
                    }
                    else
                    {
                        // The product references are sent as a JSON array. The weight is nullable,
                        // and a null weight fails both comparisons, so no band matches and
                        // shipping stays 0.
                        weigthByOrder = await Routes.getAmountTotalWeight(JsonConvert.SerializeObject(order_Detail.Select(x => x.IdReference)), AppSettings.BusinessId, AppSettings.Language);
                        foreach (FareVM w in fare)
                        {
                            if (weigthByOrder > min && weigthByOrder <= w.FareRate)
                            {
                                Total = Total + w.FareAmount;
                                Shipping = w.FareAmount;
                                break;
                            }
                            min = w.FareRate;
                        }
                    }
                }
                
                // Rounding happens only after the shipping amount has been added, so the fare
                // amount is included in the rounded total.
                Total = Math.Round(Total, 2);
                Shipping = Math.Round(Shipping, 2);

                rt.Total = Total;
                rt.Shipping = Shipping;
                // The sorted band list is returned too, so the caller can show the same bands that
                // were used.
                rt.fare = fare;
            }
            catch (System.Exception ex)
            {
                rt.Exception = ex;
            }
            return rt;
        }

        /// <summary>
        /// Sends one transaction and then one line per item. Discount, wallet and points are sent
        /// as negative-priced lines. Every amount is multiplied by 1,000,000 and cast to long,
        /// which drops any fraction of a micro-unit.
        /// </summary>
        public void sendTransactionToGoogleAnalytics(decimal Total, decimal Shipping, OrderVM order, List<OrderDetailVM> order_Detail, WalletVM wallet, bool walletIsChecked, PointsUserVM points, bool pointsIsChecked, decimal equivalentToPointsUsed)
        {
            var transaction = new Plugin.GoogleAnalytics.Abstractions.Model.Transaction();
            var transactionItem = new Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem();

            IList<Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem> item_collection = new List<Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem>();
            Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem itemGG;

            string TransactionId = order.OrderId;
            string CurrencyCode = AppSettings.Business.MainCurrencyCode;

            // Starts from the checkout total and is reduced by the wallet amount used. What
            // remains becomes the reported transaction total.
            decimal SubTotal = Total;
            decimal Item_value;

            foreach (OrderDetailVM w in order_Detail)
            {
                itemGG = new Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem();
                itemGG.TransactionId = TransactionId;
                itemGG.CurrencyCode = CurrencyCode;
                // Example: a unit price of 12.50 becomes 12,500,000 micros. The quantity cast to
                // long truncates any fractional quantity.
                itemGG.PriceInMicros = (long)(w.UnitPriceAmount * 1000000);
                itemGG.Quantity = (long)w.Quantity;
                itemGG.Name = w.Description;
                itemGG.SKU = w.IdReference;
                item_collection.Add(itemGG);
            }

            // The order-level discount is reported as a single line with a negative price, named
            // and identified by the localized "discount" text.
            if (order.DiscountAmount > 0)
            {
                itemGG = new Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem();
                itemGG.TransactionId = TransactionId;
                itemGG.CurrencyCode = CurrencyCode;
                itemGG.PriceInMicros = -(long)(order.DiscountAmount * 1000000);
                itemGG.Quantity = 1;
                itemGG.Name = Resources.GetString("discount");
                itemGG.SKU = Resources.GetString("discount");
                item_collection.Add(itemGG);
            }

            if (walletIsChecked && wallet != null && wallet.Balance > 0)
            {
                // The wallet covers at most the remaining total. Example: total 120 and balance 50
                // give a line of -50 and leave 70; a balance of 200 gives -120 and leaves 0.
                if (wallet.Balance >= SubTotal)
                    Item_value = SubTotal;
                else
                    Item_value = wallet.Balance;

                SubTotal -= Item_value;

                itemGG = new Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem();
                itemGG.TransactionId = TransactionId;
                itemGG.CurrencyCode = CurrencyCode;
                itemGG.PriceInMicros = -(long)(Item_value * 1000000);
                itemGG.Quantity = 1;
                itemGG.Name = Resources.GetString("wallet");
                itemGG.SKU = Resources.GetString("wallet");
                item_collection.Add(itemGG);
            }

            // The points line is only added while something remains after the wallet, so a wallet
            // that covered everything suppresses it.
            if (pointsIsChecked && points != null && points.Remaining > 0 && SubTotal > 0)
            {
                itemGG = new Plugin.GoogleAnalytics.Abstractions.Model.TransactionItem();
                itemGG.TransactionId = TransactionId;
                itemGG.CurrencyCode = CurrencyCode;
                itemGG.PriceInMicros = -(long)(equivalentToPointsUsed * 1000000);
                itemGG.Quantity = 1;
                itemGG.Name = Resources.GetString("points");
                itemGG.SKU = Resources.GetString("points");
                item_collection.Add(itemGG);
            }

            transaction.TransactionId = TransactionId;
            transaction.Affiliation = AppSettings.Business.BusinessName;
            // Tax is sent as zero because TaxAmount is already part of the total that getFare
            // built.
            transaction.TotalCostInMicros = (long)(SubTotal * 1000000);
            transaction.TotalTaxInMicros = 0;
            transaction.ShippingCostInMicros = (long)(Shipping * 1000000);
            transaction.CurrencyCode = CurrencyCode;

            // The transaction header is sent before its item lines, all under the same
            // TransactionId.
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendTransaction(transaction);

            foreach (var item in item_collection)
            {
                Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendTransactionItem(item);
            }
        }
        
        /// <summary>
        /// Rebuilds the product summary: the container is cleared first, so a null detail list
        /// leaves it empty. A tapped line goes to the page's openProductTapped, if it gives one.
        /// </summary>
        public void populateproduct(List<OrderDetailVM> order_Detail, StackLayout product_Content, EventHandler openProductTapped = null)
        {
            product_Content.Children.Clear();
            if (order_Detail != null)
            {
                Frame frame;
                StackLayout content, content_detail, content_price, content_shop, content_header;
                CachedImage img_Product;
                TapGestureRecognizer openProduct;
                ItemCart itemCart;
                CustomLabel label;

                // Each detail line becomes its own Frame holding a header row, an image-and-detail
                // row and a price row.
                foreach (OrderDetailVM o in order_Detail)
                {

                    openProduct = new TapGestureRecognizer();
                    frame = new Frame();
                    content = new StackLayout();

                    content_shop = new StackLayout();

                    content_price = new StackLayout();

                    content_header = new StackLayout();

                    itemCart = new ItemCart();

                    frame.HasShadow = GeneralViews.HasShadow();
                    frame.CornerRadius = 0;
                    content.Padding = 0;
                    content.Margin = 0;
                    // The ItemCart wraps the line so the price labels can bind to Product.Price
                    // and TotalPrice instead of copying the values.
                    itemCart.Product = new ProductVM()
                    {
                        ProductCode = o.GroupItemID,
                        Quantity = o.QtyGeneralProduct,
                        Price = o.UnitPriceAmount,
                        WithDiscount = o.UnitDiscountAmount > 0,
                        DiscountValue = o.UnitDiscountAmount
                    };
                    // Example: price 10, unit discount 2 and quantity 3 give a line total of 24.
                    // The int cast below truncates a fractional quantity.
                    itemCart.TotalPrice = (o.UnitPriceAmount - o.UnitDiscountAmount) * o.Quantity;
                    itemCart.OrderDetail = o;
                    itemCart.Quantity = (int)o.Quantity;

                    content_header.Orientation = StackOrientation.Horizontal;
                    content_header.HorizontalOptions = LayoutOptions.End;

                    content_detail = populateDetail(o, itemCart);

                    //solo mostrara la imagen principal del producto
                    img_Product = getImage(string.IsNullOrEmpty(o.ImageUrl) ? null : AppSettings.UrlS3 + o.ImageUrl, 90);

                    openProduct = new TapGestureRecognizer();
                    // The page's handler replaces the built-in navigation handler instead of
                    // adding to it.
                    openProduct.Tapped += openProductTapped ?? openProduct_Tapped;

                    // The tap handler reads the OrderDetailVM back from the tapped view's
                    // BindingContext, so this binding must stay on the same view that carries the
                    // gesture.
                    content_shop.BindingContext = o;
                    content_shop.GestureRecognizers.Add(openProduct);
                    content_shop.BackgroundColor = Color.White;
                    content.Orientation = StackOrientation.Horizontal;

                    content_price.Orientation = StackOrientation.Horizontal;
                    content_price.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    content_price.Padding = new Thickness(5);
                    content_price.Children.Add(getLabel(String.Format("{0} : ", Resources.GetString("price")), "#999999"));

                    label = getLabel("", "#4d4d4d");
                    label.BindingContext = itemCart;
                    // string.Format turns the doubled braces into a binding format such as "$
                    // {0:0.00}", so the symbol is fixed now and the number is filled in by the
                    // binding.
                    label.SetBinding(Label.TextProperty, "Product.Price", BindingMode.OneWay, null, string.Format("{0} {{0:0.00}}", AppSettings.Business.MainCurrencySymbol));
                    content_price.Children.Add(label);

                    if (itemCart.Product.WithDiscount)
                    {
                        // With a discount, the original price is underlined and the offer price is
                        // added after it. The offer price is computed once here as price minus
                        // discount and is not bound, so it will not follow later changes to the
                        // ItemCart.
                        label.Underline = true;

                        label = getLabel(String.Format("{0} : ", Resources.GetString("offer")), "#999999");
                        label.BindingContext = itemCart;
                        content_price.Children.Add(label);

                        label = getLabel("", "#4d4d4d");
                        label.BindingContext = itemCart;
                        label.Text = string.Format("{0} {1:0.00}", AppSettings.Business.MainCurrencySymbol, itemCart.Product.Price - itemCart.Product.DiscountValue);
                        content_price.Children.Add(label);
                    }

                    content_price.Children.Add(getLabel(String.Format("{0} : ", Resources.GetString("total")), "#999999"));

                    label = getLabel("", "#4d4d4d");
                    label.BindingContext = itemCart;
                    label.SetBinding(Label.TextProperty, "TotalPrice", BindingMode.OneWay, null, string.Format("{0} {{0:0.00}}", AppSettings.Business.MainCurrencySymbol));
                    content_price.Children.Add(label);

                    content.Children.Add(img_Product);
                    content.Children.Add(content_detail);

                    content_shop.Children.Add(content_header);
                    content_shop.Children.Add(content);
                    content_shop.Children.Add(content_price);

                    frame.Content = content_shop;
                    product_Content.Children.Add(frame);
                }
            }

        }

        /// <summary>
        /// COMBO lines open the combo tab page, and every other product type opens the product
        /// detail page. PushAsync is not awaited.
        /// </summary>
        void openProduct_Tapped(object sender, EventArgs e)
        {
            OrderDetailVM obj = ((sender as Xamarin.Forms.View).BindingContext as OrderDetailVM);
            switch (obj.ProductType)
            {
                case "COMBO":
                    context.Navigation.PushAsync(new ProductsComboTabbedPage(obj.IdReference));
                    break;
                case "PRODUCT":
                    context.Navigation.PushAsync(new ProductDetailPage(obj.IdReference));
                    break;
                default:
                    context.Navigation.PushAsync(new ProductDetailPage(obj.IdReference));
                    break;
            }
        }

        /// <summary>
        /// The context parameter here is the line's ItemCart, not the page field. A null detail
        /// gives back an empty layout.
        /// </summary>
        private StackLayout populateDetail(OrderDetailVM product, ItemCart context)
        {
            StackLayout content_detail = new StackLayout();
            Label l1 = new Label();
            Label l4 = new Label();
            content_detail.HorizontalOptions = LayoutOptions.FillAndExpand;
            if (product != null)
            {
                l1.Text = product.Description;
                l1.TextColor = Color.FromHex("#4d4d4d");
                l1.FontAttributes = FontAttributes.Bold;
                l1.BindingContext = l1.BindingContext?.ToString() + product.IdReference;

                l4.TextColor = Color.FromHex("#4d4d4d");
                // Shows the quantity exactly as stored, so a fractional quantity appears here
                // untruncated even though ItemCart.Quantity is truncated.
                l4.Text = string.Format("{0} : {1}", Resources.GetString("quantity"), product.Quantity);
                l4.FontAttributes = FontAttributes.Bold;
                l4.Margin = new Thickness(0, 10, 0, 0);
                l4.HorizontalOptions = LayoutOptions.Start;

                content_detail.Children.Add(l1);
                content_detail.Children.Add(l4);
                // Clears the cart item's changed flag, because the summary is built from values
                // that are already saved.
                context.IsChanged = false;
            }
            return content_detail;
        }

        /// <summary>
        /// Labels created with an empty title are the value labels whose text arrives later by
        /// binding or assignment. They get a font size of 16, which sets them apart from the
        /// captions.
        /// </summary>
        private CustomLabel getLabel(string title, string textColor, bool underline = false)
        {
            CustomLabel label = new CustomLabel();
            label.TextColor = Color.FromHex(textColor);
            label.FontAttributes = FontAttributes.Bold;
            label.Text = title;
            label.Underline = underline;

            if (String.IsNullOrEmpty(title))
            {
                label.FontSize = 16;
            }

            return label;
        }

        private CachedImage getImage(string urlImage, int hw)
        {
            CachedImage img = new CachedImage();
            img.DownsampleToViewSize = true;
            img.WidthRequest = hw;
            img.HeightRequest = hw;
            // An empty or null URL falls back to the embedded placeholder image, so every card has
            // an image of the same square size.
            img.Source = (String.IsNullOrEmpty(urlImage)) ? EmbeddedImage.getImageSource("noimage.png") : urlImage;
            img.VerticalOptions = LayoutOptions.CenterAndExpand;
            img.Aspect = Aspect.AspectFit;
            img.Margin = new Thickness(3);
            return img;
        }

        /// <summary>
        /// The popup is shown before the addresses load and is hidden again when the list is null
        /// or empty. Each call first clears the previous rows.
        /// </summary>
        public async Task showAddressList(StackLayout content_PopUp, ContentView contentView_popup, TypeUserAddress typeAddress)
        {

            content_PopUp.Children.Clear();
            contentView_popup.IsVisible = true;
            CustomStackLayout tmp_v;
            Label tmp_l, tmp_1, tmp_2, tmp_3;
            List<UserAddressVM> address;
            TapGestureRecognizer tgr;

            // Any value other than BILLING loads shipping addresses.
            if (typeAddress == TypeUserAddress.BILLING)
            {
                address = await AddressList.getBillingAddress();
            }
            else
            {
                address = await AddressList.getShippingAddress();
            }

            if (address != null && address.Count > 0)
            {
                tmp_l = new Label();
                tmp_l.Text = Resources.GetString("selectYourAddress");
                tmp_l.HorizontalOptions = LayoutOptions.CenterAndExpand;
                tmp_l.FontSize = 14;
                tmp_l.Margin = new Thickness(0, 10);
                tmp_l.TextColor = Color.White;
                content_PopUp.Children.Add(tmp_l);

                content_PopUp.Spacing = 2;
                // The list starts invisible and 800 units above its place. The two 250 ms
                // animations are not awaited, so the fade and the slide run together.
                content_PopUp.Opacity = 0;
                content_PopUp.TranslationY = -800;
                foreach (UserAddressVM a in address)
                {
                    tmp_v = new CustomStackLayout();
                    tmp_l = new Label();
                    tmp_1 = new Label();
                    tmp_2 = new Label();
                    tmp_3 = new Label();
                    tgr = new TapGestureRecognizer();
                    tgr.Tapped += selectAddressList_Tapped;

                    tmp_v.Color = Color.White;
                    tmp_v.ColorThickness = Color.LightGray;
                    tmp_v.Thickness = 1;
                    tmp_v.HorizontalOptions = LayoutOptions.FillAndExpand;
                    tmp_v.Padding = new Thickness(10);

                    // The address is kept as the row's binding context so the tap handler can pass
                    // it to subscribers.
                    tmp_v.BindingContext = a;

                    tmp_v.GestureRecognizers.Add(tgr);

                    tmp_l.FontSize = 14;

                    // Missing first or last names become empty strings instead of breaking the
                    // name line.
                    tmp_l.Text = string.Format("{0} {1}", a.FirstName ?? string.Empty, a.LastName ?? string.Empty);
                    tmp_1.Text = a.AddressLine1;
                    tmp_2.Text = a.AddressLine2;
                    tmp_3.Text = a.Phone;

                    tmp_v.Children.Add(tmp_l);
                    tmp_v.Children.Add(tmp_1);
                    tmp_v.Children.Add(tmp_2);
                    tmp_v.Children.Add(tmp_3);

                    content_PopUp.Children.Add(tmp_v);
                }

                content_PopUp.FadeTo(1, 250);
                content_PopUp.TranslateTo(0, 0, 250);
            }
            else
            {
                contentView_popup.IsVisible = false;
            }
        }

        public enum TypeUserAddress { SHIPPING, BILLING };

        public delegate void SelectedAddressList(UserAddressVM userAddress);
        public event SelectedAddressList SelectedAddressList_Event;

        /// <summary>
        /// Raises SelectedAddressList_Event with the tapped row's address. When nothing is
        /// subscribed, the tap does nothing.
        /// </summary>
        void selectAddressList_Tapped(object sender, EventArgs e)
        {
            CustomStackLayout v = (sender as CustomStackLayout);
            if (v.BindingContext != null)
            {
                SelectedAddressList_Event?.Invoke(v.BindingContext as UserAddressVM);
            }
        }
    }

    /// <summary>
    /// Result of getFare. A non-null Exception means the lookup failed and the amounts were not
    /// filled.
    /// </summary>
    public class CheckoutFare
    {
        public decimal Total
        {
            get; set;
        }

        public decimal Shipping
        {
            get; set;
        }

        public List<FareVM> fare { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Treats routes with equal Country as duplicates. The hash uses the same field, so Distinct or
    /// grouping with this comparer keeps one route per country.
    /// </summary>
    public class RouterVMCountryEqualityComparer : IEqualityComparer<RouteVM>
    {
        public bool Equals(RouteVM x, RouteVM y)
        {
            return x.Country.Equals(y.Country);
        }

        public int GetHashCode(RouteVM obj)
        {
            return obj.Country.GetHashCode();
        }
    }

    /// <summary>
    /// Same as the country comparer, but keyed on Department, giving one route per department.
    /// </summary>
    public class RouterVMDepartmentEqualityComparer : IEqualityComparer<RouteVM>
    {
        public bool Equals(RouteVM x, RouteVM y)
        {
            return x.Department.Equals(y.Department);
        }

        public int GetHashCode(RouteVM obj)
        {
            return obj.Department.GetHashCode();
        }
    }
}

/*
 * Builds the wish-list tab from the products the Renberen API returns, and refetches them on every
 * appearance. loadWishList clears the rows and shows a loading indicator while it awaits
 * GetWishList. It then either adds one framed row per product or switches to the empty panel. Each
 * row's stack layout carries its ProductVM as BindingContext, and the tap and delete handlers read
 * the product back from the sender rather than from any field. A tap pushes the combo or detail
 * page, and a successful delete reloads the whole list, so rows are never removed one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ECommerce.CustomControl;
using ECommerce.Extensions;
using FFImageLoading.Forms;
using Renberen;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.WishList
{
    /// <summary>
    /// The wish-list tab: the user's saved products, each opening its page or removed from the
    /// list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WishListPage : ContentPage
    {
        /// <summary>
        /// Assigned selectedPageEvent in the constructor, whose body is empty, so invoking it does
        /// nothing unless other code assigns another handler.
        /// </summary>
        public SelectedPage selectedPage;

        /// <summary>
        /// Only sets up the header; the products load in OnAppearing, so a page that is built but
        /// never shown never calls the API.
        /// </summary>
        public WishListPage(string title, string image, string icon)
        {
            InitializeComponent();
            Title = title;
            Icon = icon;
            ImageCity.Source = image;
            selectedPage = selectedPageEvent;
        }

        /// <summary>
        /// Reloads on every appearance (tab change, back from a product), since products are
        /// added to the list from the other pages.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await loadWishList();
        }

        private void selectedPageEvent()
        {
        }

        private async Task loadWishList()
        {
            // Clearing first makes each call replace the rows instead of appending to the ones
            // from the previous visit.
            sl_WishList.Children.Clear();
            var loading = GeneralViews.CreateIndicator(sl_WishList);
            List<ProductVM> products = await Renberen.Api.WishList.GetWishList();
            GeneralViews.RemoveRotating(sl_WishList, loading);
            // A null result and an empty list are handled alike: both hide the list and show the
            // empty panel.
            if (products != null && products.Count > 0)
            {
                sl_Empty.IsVisible = false;
                sl_WishList.IsVisible = true;
                foreach (var product in products)
                {
                    sl_WishList.Children.Add(createItem(product));
                }
            }
            else
            {
                sl_WishList.IsVisible = false;
                sl_Empty.IsVisible = true;
                GeneralViews.Empty(sl_Empty);
            }
        }

        /// <summary>
        /// Lays out a Frame holding a horizontal StackLayout of image, detail column and delete
        /// button; only the image and the name label take taps, and they share one recognizer.
        /// </summary>
        private Xamarin.Forms.View createItem(ProductVM product)
        {
            Frame frame = new Frame();
            StackLayout sl_content = new StackLayout();
            StackLayout sl_detail = new StackLayout();
            CachedImage image = new CachedImage();
            Label lbl_Name = new Label();
            CustomLabel lbl_Price = new CustomLabel();
            Button btn_Delete = new Button();
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += product_Tapped;

            frame.HasShadow = GeneralViews.HasShadow();
            frame.CornerRadius = 0;
            frame.Padding = new Thickness(2);
            frame.Margin = new Thickness(5, 0);

            // The row's views read the product from this inherited context.
            sl_content.BindingContext = product;
            sl_content.Orientation = StackOrientation.Horizontal;
            sl_content.BackgroundColor = Color.White;

            image.HeightRequest = 90;
            image.WidthRequest = 90;
            image.Margin = new Thickness(5);
            image.Aspect = Aspect.AspectFit;
            image.DownsampleToViewSize = true;
            image.LoadingPlaceholder = "picture.png";
            // A null or empty ResourceLink falls back to the embedded noimage.png; otherwise the
            // link is appended to AppSettings.UrlS3 with no separator added, so it must already
            // fit that prefix.
            image.Source = string.IsNullOrEmpty(product.ResourceLink) ? EmbeddedImage.getImageSource("noimage.png") : AppSettings.UrlS3 + product.ResourceLink;
            image.GestureRecognizers.Add(tap);

            sl_detail.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl_detail.VerticalOptions = LayoutOptions.Center;
            lbl_Name.Text = product.ProductName ?? "";
            lbl_Name.TextColor = Color.FromHex("#333333");
            lbl_Name.FontAttributes = FontAttributes.Bold;
            lbl_Name.GestureRecognizers.Add(tap);
            sl_detail.Children.Add(lbl_Name);

            // If the "price" resource is Price, the symbol is $ and Price is 12.50, the label
            // reads "Price : $ 12.50", with the decimal formatted in the current culture.
            lbl_Price.Text = string.Format("{0} : {1} {2}", AppResources.Extensions.Resources.GetString("price"), AppSettings.Business.MainCurrencySymbol, product.Price);
            lbl_Price.TextColor = Color.FromHex("#773CAC");
            lbl_Price.FontAttributes = FontAttributes.Bold;
            sl_detail.Children.Add(lbl_Price);
            // A discounted product keeps its price struck through and shows the offer price.
            if (product.WithDiscount)
            {
                lbl_Price.Underline = true;
                // Added only for discounted products, below the price; if the "offer" resource is
                // Offer and DiscountValue is 15, it reads "Offer : $ 15", in the same format as
                // the price line.
                sl_detail.Children.Add(new Label
                {
                    Text = string.Format("{0} : {1} {2}", AppResources.Extensions.Resources.GetString("offer"), AppSettings.Business.MainCurrencySymbol, product.DiscountValue),
                    TextColor = Color.FromHex("#773CAC"),
                    FontAttributes = FontAttributes.Bold
                });
            }

            btn_Delete.Text = AppResources.Extensions.Resources.GetString("delete");
            btn_Delete.Image = "delete.png";
            btn_Delete.TextColor = Color.FromHex("#525252");
            btn_Delete.BackgroundColor = Color.Transparent;
            btn_Delete.VerticalOptions = LayoutOptions.Center;
            // The button gets no BindingContext of its own; it inherits the product from
            // sl_content, and btn_Delete_Clicked relies on that.
            btn_Delete.Clicked += btn_Delete_Clicked;

            sl_content.Children.Add(image);
            sl_content.Children.Add(sl_detail);
            sl_content.Children.Add(btn_Delete);
            frame.Content = sl_content;

            return frame;
        }

        private void product_Tapped(object sender, EventArgs e)
        {
            var view = sender as Xamarin.Forms.View;
            var product = view.BindingContext as ProductVM;
            // The tab sits in a navigation page inside the home tabs, so the product page goes on
            // the NavigationPage above them, as the home tab does.
            var nav = Parent.Parent.Parent as NavigationPage;
            view.IsEnabled = false;
            // The match is exact and case-sensitive: only "COMBO" opens the combo tabs, and any
            // other value, null included, opens the detail page.
            switch (product.ProductType)
            {
                case "COMBO":
                    nav.PushAsync(new ProductsComboTabbed.ProductsComboTabbedPage(product.ProductCode));
                    break;
                default:
                    nav.PushAsync(new ProductDetail.ProductDetailPage(product.ProductCode));
                    break;
            }
            view.IsEnabled = true;
        }

        private async void btn_Delete_Clicked(object sender, EventArgs e)
        {
            var btn_Delete = sender as Button;
            var product = btn_Delete.BindingContext as ProductVM;
            // Disabled before the request so that repeated clicks send no second delete while the
            // first is pending.
            btn_Delete.IsEnabled = false;
            Function.showLoading(true, "pleaseWait");
            // Item2 is the store's own answer text.
            var deleted = await Renberen.Api.WishList.DeleteWish(product.ProductCode);
            // On success the reload discards this row, button included, so only the failure branch
            // re-enables the button for a retry.
            if (deleted.Item1)
            {
                Function.showSuccess(deleted.Item2, false);
                await loadWishList();
            }
            else
            {
                Function.showError(deleted.Item2, false);
                btn_Delete.IsEnabled = true;
            }
        }

        public delegate void SelectedPage();
    }
}

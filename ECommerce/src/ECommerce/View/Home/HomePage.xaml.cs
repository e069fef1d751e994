/*
 * Builds a Xamarin.Forms home page. It has a random-product carousel with tappable dot indicators,
 * a cart badge, a combos section, three product sections (most viewed, new, featured) and an
 * optional mailing-list form. It also has a search bar with autocomplete suggestions. LoadHome
 * builds everything on appearance, but only while IsLoaded is false. Navigating to a product or a
 * GeneralViews item sets IsLoaded, so coming back does not rebuild the page, and the refresh icon
 * clears it to force a reload. The search code shares the isCancelSearch and isSelected flags
 * between TextChanged, suggestion selection and the BackgroundWorker.
 */
using Renberen.Api;
using Renberen.Entidades;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Renberen;
using AppResources.Extensions;
using ECommerce.Extensions;
using ECommerce.View.ProductsComboTabbed;
using ECommerce.View.ProductDetail;
using ECommerce.View.Products;
using System.Timers;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ECommerce.View.Home
{
    public partial class HomePage : ContentPage
    {
        public delegate void SelectedPage();
        public SelectedPage selectedPage;

        public static Timer timer;

        GeneralViews generic;

        /// <summary>
        /// Gates LoadHome. It becomes true after a full load and also just before leaving for a
        /// product, so OnAppearing on return skips the reload. Only Icon_refresh_Clicked sets it
        /// back to false.
        /// </summary>
        bool IsLoaded = false;
        bool IsBarVisible;
        List<ProductVM> randomProducts;
        /// <summary>
        /// Index of the dot currently shown at full opacity. selectDot dims this one before
        /// brightening the new one.
        /// </summary>
        int currentSelectedIndex;
        /// <summary>
        /// Raised on every typed change and lowered only when a new lookup starts. Both the worker
        /// and its UI callback read it to drop lookups that were overtaken.
        /// </summary>
        bool isCancelSearch;
        /// <summary>
        /// Set when a suggestion is picked, so that the TextChanged raised by writing that
        /// suggestion into the box does not start another lookup.
        /// </summary>
        bool isSelected;
        ProductsApi productApi = new ProductsApi();
        /// <summary>
        /// Product lists keyed by section name. LoadHome reads the keys MOSTVIEWED, NEW and
        /// FEATURED.
        /// </summary>
        Dictionary<string, List<ProductVM>> products = new Dictionary<string, List<ProductVM>>();
        BackgroundWorker workerSearch;
        ObservableCollection<string> itemsSearch;

        public HomePage(string cityName, string image, string icon)
        {
            // Must run first, because every later line uses controls that the XAML creates.
            InitializeComponent();

            Title = cityName;
            Icon = icon;

            selectedPage = selectedPageEvent;
            // Starts from the visibility set in XAML, so the first search tap toggles against the
            // real state.
            IsBarVisible = content_SearhBar.IsVisible;
            sl_Subscriber.IsVisible = false;

            itemsSearch = new ObservableCollection<string>();
            list_ViewAutoComplete.ItemsSource = itemsSearch;

            workerSearch = new BackgroundWorker();
            workerSearch.DoWork += new DoWorkEventHandler(workerSearch_DoWork);
            // Lets TextChanged call CancelAsync while a lookup is still flagged busy.
            workerSearch.WorkerSupportsCancellation = true;

            generic = new GeneralViews();
            // Both GeneralViews events only set IsLoaded, so returning from a page they open does
            // not rebuild the home page.
            generic.SelectedProductEvent += selectedProdut;
            generic.ShowViewMoreEvent += viewMoreEvent;
        }

        void selectedPageEvent()
        {
        }

        async void btn_Buscar_Clicked(System.Object sender, System.EventArgs e)
        {
            await searchProduct();
        }

        async void txt_search_Completed(System.Object sender, System.EventArgs e)
        {
            await searchProduct();
        }

        /// <summary>
        /// Hides the suggestions and shows a loading indicator, then queries the typed text. A
        /// ProductsPage is pushed only when at least one product comes back; otherwise only the
        /// loading indicator disappears.
        /// </summary>
        async Task searchProduct()
        {
            list_ViewAutoComplete.IsVisible = false;
            Function.showLoading(true, "pleaseWait");
            List<ProductVM> Res = await ProductsApi.searchProducts(this.txt_search.Text);
            // Assumes this page sits three parents below the NavigationPage; the same lookup is
            // used in every navigation handler here.
            var nav = Parent.Parent.Parent as NavigationPage;
            if (Res != null && Res.Count > 0)
            {
                await nav.PushAsync(new ProductsPage(Res)
                {
                    Nav = nav,
                    Title = AppResources.Extensions.Resources.GetString("searchResult"),
                });
            }
            Function.showLoading(false);
        }

        void search_Clicked(System.Object sender, System.EventArgs e)
        {
            IsBarVisible = !IsBarVisible;
            content_SearhBar.IsVisible = IsBarVisible;
        }

        /// <summary>
        /// Runs each time the page is shown. LoadHome returns at once when IsLoaded is already
        /// true.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadHome();
        }

        void showProductTapped(object sender, System.EventArgs e)
        {
            var productVM = (sender as Xamarin.Forms.View).BindingContext as ProductVM;

            // Set before pushing, so the OnAppearing that follows the return leaves the current
            // content in place.
            IsLoaded = true;
            if (productVM != null)
            {
                // Only "COMBO" opens the tabbed combo page. "PRODUCT" and any other value open the
                // product detail page.
                switch (productVM.ProductType)
                {
                    case "COMBO":
                        var nav = Parent.Parent.Parent as NavigationPage;
                        nav.PushAsync(new ProductsComboTabbedPage(productVM.ProductCode));
                        break;
                    case "PRODUCT":
                        var nav1 = Parent.Parent.Parent as NavigationPage;
                        nav1.PushAsync(new ProductDetailPage(productVM.ProductCode));
                        break;
                    default:
                        var nav2 = Parent.Parent.Parent as NavigationPage;
                        nav2.PushAsync(new ProductDetailPage(productVM.ProductCode));
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the price area each time a cell gets a new product. Clearing is needed because
        /// a recycled cell still holds the rows of its previous product.
        /// </summary>
        void contentPrice_BindingContextChanged(System.Object sender, System.EventArgs e)
        {
            var contentPrice = sender as StackLayout;
            var productVM = contentPrice.BindingContext as ProductVM;
            // A cell that is created or recycled is unbound (null context) for a moment; nothing to show.
            if (productVM == null)
                return;
            Button btn_showMore = new Button
            {
                Text = AppResources.Extensions.Resources.GetString("showMore"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("#000000"),
                TextColor = Color.FromHex("#FFFFFF"),
                FontAttributes = FontAttributes.Bold
            };
            btn_showMore.Clicked += showProductTapped;

            contentPrice.Children.Clear();
            // A discounted product shows two rows: the original price underlined and the offer
            // value plain.
            if (productVM.WithDiscount)
            {
                addPrices(string.Format("{0} : ", AppResources.Extensions.Resources.GetString("price")), productVM.Price, true, contentPrice);
                addPrices(string.Format("{0} : ", AppResources.Extensions.Resources.GetString("offer")), productVM.DiscountValue, false, contentPrice);
            }
            else
            {
                addPrices(string.Format("{0} : ", AppResources.Extensions.Resources.GetString("price")), productVM.Price, false, contentPrice);
            }
            contentPrice.Children.Add(btn_showMore);
        }

        /// <summary>
        /// Builds one horizontal row from a bold title and the amount prefixed with the currency
        /// symbol from AppSettings, and appends it to sl_Price. With symbol S and value 12.5, the
        /// amount reads "S 12.5".
        /// </summary>
        void addPrices(string text, decimal value, bool underline, StackLayout sl_Price)
        {
            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(30, 0, 30, 0)
            };
            var lbl_title = new Label()
            {
                TextColor = Color.FromHex("#773CAC"),
                Text = text,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var lbl_price = new CustomControl.CustomLabel()
            {
                TextColor = Color.FromHex("#773CAC"),
                Text = string.Format("{0} {1}", AppSettings.Business.MainCurrencySymbol, value.ToString()),
                FontSize = 16,
                Underline = underline,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack.Children.Add(lbl_title);
            stack.Children.Add(lbl_price);
            sl_Price.Children.Add(stack);
        }

        /// <summary>
        /// Resets the layout and downsampling settings on every bind. Loads the product image from
        /// AppSettings.UrlS3 joined with ResourceLink, or the embedded placeholder when there is no
        /// product or no link.
        /// </summary>
        void img_product_BindingContextChanged(System.Object sender, System.EventArgs e)
        {
            var img_Product = sender as FFImageLoading.Forms.CachedImage;
            var productVM = img_Product.BindingContext as ProductVM;

            img_Product.DownsampleToViewSize = true;
            img_Product.HorizontalOptions = LayoutOptions.FillAndExpand;
            img_Product.VerticalOptions = LayoutOptions.Start;
            img_Product.Aspect = Aspect.AspectFit;
            img_Product.HeightRequest = 270;
            img_Product.DownsampleUseDipUnits = true;

            if (productVM != null && !String.IsNullOrEmpty(productVM.ResourceLink))
            {
                img_Product.Source = AppSettings.UrlS3 + productVM.ResourceLink;
            }
            else
            {
                img_Product.Source = EmbeddedImage.getImageSource("picture.png");
            }
        }
        void lbl_ProductName_BindingContextChanged(System.Object sender, System.EventArgs e)
        {
            var lbl_Title = sender as Label;
            var productVM = lbl_Title.BindingContext as ProductVM;
            // Names over 50 characters are cut to 50 and get " ...". A 60-character name shows its
            // first 50 characters plus " ...", and a 50-character name is shown whole.
            if (!String.IsNullOrEmpty(productVM?.ProductName))
                lbl_Title.Text = productVM.ProductName.Substring(0, Math.Min(50, productVM.ProductName.Length)) + (productVM.ProductName.Length <= 50 ? string.Empty : " ...");
        }

        void item_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        void Icon_refresh_Clicked(System.Object sender, System.EventArgs e)
        {
            // Clearing the flag first is what makes the following OnAppearing call run LoadHome's
            // full rebuild.
            IsLoaded = false;
            OnAppearing();
        }

        void viewMoreEvent(object sender, List<ProductVM> products)
        {
            IsLoaded = true;
        }

        void selectedProdut(object sender, ProductVM product)
        {
            IsLoaded = true;
        }

        /// <summary>
        /// A swipe moves the highlighted dot to the carousel's new position.
        /// </summary>
        void carouselProductImage_PositionSelected(System.Object sender, Xamarin.Forms.PositionChangedEventArgs e)
        {
            selectDot(e.CurrentPosition);
        }

        void selectCarouseImage_Tapped(System.Object sender, System.EventArgs e)
        {
            // Each dot's BindingContext holds its index, set in populateCarouselDots, so parsing
            // its text gives the position to show.
            int index = Int32.Parse((sender as Xamarin.Forms.View)?.BindingContext?.ToString() ?? "");
            selectDot(index);
        }

        /// <summary>
        /// Validates in order: email present, name present, email well-formed. Only the first
        /// failure is reported. The button stays disabled during the request and is re-enabled on
        /// every path.
        /// </summary>
        async void btn_SendSubscribe_Clicked(System.Object sender, System.EventArgs e)
        {
            btn_SendSubscribe.IsEnabled = false;
            string Res = string.Empty;
            if (!string.IsNullOrEmpty(txt_emailSubscribe.Text))
            {
                if (!string.IsNullOrEmpty(txt_NameSubscribe.Text))
                {
                    if (Function.validateEmail(txt_emailSubscribe.Text))
                    {
                        Function.showLoading(true, "pleaseWait");
                        Res = await Renberen.Api.MailList.insertSubscriber(txt_NameSubscribe.Text, txt_emailSubscribe.Text, AppSettings.MailListVM.MailListId);
                        Function.showLoading(false);
                        // The service answers with a status string. Any value other than "Exists"
                        // or "Success" is reported as an error.
                        switch (Res)
                        {
                            case "Exists":
                                Function.showAlert(string.Empty, "alreadyBeenSubscribed");
                                break;

                            case "Success":
                                Function.showSuccess("added");
                                break;

                            case "Error":
                            default:
                                Function.showError("errorProcess");
                                break;
                        }
                    }
                    else
                    {
                        Function.showAlert("warning", "invalidEmail");
                    }
                }
                else
                {
                    Function.showAlert("warning", string.Format(AppResources.Extensions.Resources.GetString("emptyField"), "'" + AppResources.Extensions.Resources.GetString("yourName") + "'"), false);
                }
            }
            else
            {
                Function.showAlert("warning", string.Format(AppResources.Extensions.Resources.GetString("emptyField"), "'" + AppResources.Extensions.Resources.GetString("email") + "'"), false);
            }
            btn_SendSubscribe.IsEnabled = true;
        }

        void btn_ClearSearch_Clicked(System.Object sender, System.EventArgs e)
        {
            txt_search.Text = string.Empty;
        }

        void txt_search_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // The clear button appears only when the text has something besides whitespace.
            if (!string.IsNullOrEmpty(txt_search.Text?.Trim()))
            {
                btn_ClearSearch.IsVisible = true;
            }
            else
            {
                btn_ClearSearch.IsVisible = false;
            }

            // Skipped once right after a suggestion is picked. Otherwise any pending lookup is
            // flagged cancelled before a new one may start.
            if (!isSelected)
            {
                isCancelSearch = true;
                if (workerSearch.IsBusy)
                {
                    workerSearch.CancelAsync();
                }
                // A lookup needs at least three characters and an idle worker. For example, "ab"
                // hides the list and "abc" starts one. If the worker is still busy, this change
                // hides the list and the next change tries again.
                if (txt_search.Text?.Length > 2 && !workerSearch.IsBusy)
                {
                    isCancelSearch = false;
                    workerSearch.RunWorkerAsync();
                }
                else
                {
                    list_ViewAutoComplete.IsVisible = false;
                }
            }
            // Reset here so only the single change caused by picking a suggestion is skipped.
            isSelected = false;
        }

        void list_ViewAutoComplete_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Set before the Text assignment, because that assignment raises TextChanged, which
            // must see the flag.
            isSelected = true;
            txt_search.Text = e.SelectedItem as string;
            list_ViewAutoComplete.IsVisible = false;
        }

        /// <summary>
        /// The handler for the BackgroundWorker's DoWork event. The text is captured before the
        /// request so the result can be matched against the box later.
        /// </summary>
        async void workerSearch_DoWork(System.Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!isCancelSearch)
            {
                var text = txt_search.Text;
                var AutoComplete = await ProductsApi.AutoComplete(text);
                // List and collection updates are marshalled to the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Checked again on the UI thread, because a later keystroke may have set
                    // isCancelSearch while the request was running. Stale results are then
                    // dropped.
                    // The text is compared too: a newer lookup lowers the flag again, and an older
                    // answer that comes after it is stale.
                    if (!isCancelSearch && text == txt_search.Text)
                    {
                        itemsSearch.Clear();
                        AutoComplete.ForEach(x => itemsSearch.Add(x));
                        // Sizes the list to fit every suggestion. For example, 4 suggestions with
                        // a row height of 40 give a height of 160.
                        list_ViewAutoComplete.HeightRequest = (list_ViewAutoComplete.ItemsSource as ObservableCollection<string>).Count * list_ViewAutoComplete.RowHeight;
                        list_ViewAutoComplete.IsVisible = true;
                    }
                });
            }
            else
            {
                // A cancelled lookup just hides the list.
                Device.BeginInvokeOnMainThread(() => list_ViewAutoComplete.IsVisible = false);
            }
        }

        /// <summary>
        /// Builds the page in a fixed order: navigation bar and GeneralViews navigation, spinner,
        /// random carousel and dots, cart badge, combos, then the three product sections. The
        /// subscriber form is shown and the spinner removed last. Each section is appended to
        /// main_layout in that order, so the order of the awaits sets the on-screen order.
        /// </summary>
        async Task LoadHome()
        {
            if (!IsLoaded)
            {
                (Parent.Parent.Parent as NavigationPage).BarTextColor = Function.OnPlatform(Color.White, Color.FromHex("#773CAC"));
                // GeneralViews needs the NavigationPage before it builds any section, so it can
                // open products from them.
                generic.nav = (Parent.Parent.Parent as NavigationPage);
                // Clearing first keeps a reload from stacking a second copy of every section.
                main_layout.Children.Clear();

                ActivityIndicator ai_Indicator = GeneralViews.CreateIndicator(content_Spinners);
                content_Spinners.Children.Add(ai_Indicator);

                // Emptied while the new random set loads, so the previous products are not shown
                // alongside the spinner.
                carouselProducts.ItemsSource = null;

                using (var randomTask = ProductsApi.getRandomProducts(5))
                {
                    randomProducts = await randomTask;
                }

                carouselProducts.ItemsSource = randomProducts;
                // Rebuilds one dot per product, with the first one highlighted.
                populateCarouselDots(0);

                using (var badgeTask = GeneralViews.SetBadgeQuantityItemCart())
                {
                    await badgeTask;
                }
                using (var combosTask = Renberen.Api.ProductCombos.getProductCombosUnmodifiable())
                {
                    var productCombos = await combosTask;
                    generic.ProductCombosViewer(productCombos, AppResources.Extensions.Resources.GetString("availableCombos"), main_layout);
                }
                using (var carouselTask = productApi.GetCarouselProducts())
                {
                    products = await carouselTask;
                }

                // A null dictionary or a missing key gives an empty list, so each section is still
                // built, with no items.
                generic.ProductsViewer(products != null && products.ContainsKey("MOSTVIEWED") ? products["MOSTVIEWED"] : new List<ProductVM>(), AppResources.Extensions.Resources.GetString("mostViewedProducts"), main_layout);
                generic.ProductsViewer(products != null && products.ContainsKey("NEW") ? products["NEW"] : new List<ProductVM>(), AppResources.Extensions.Resources.GetString("recentProducts"), main_layout);
                generic.ProductsViewer(products != null && products.ContainsKey("FEATURED") ? products["FEATURED"] : new List<ProductVM>(), AppResources.Extensions.Resources.GetString("featuredProducts"), main_layout);

                // The mailing-list form appears only when a mailing list is configured in
                // AppSettings.
                sl_Subscriber.IsVisible = AppSettings.MailListVM != null ? true : false;
                content_Spinners.Children.Clear();
                // Set last, so the flag marks a load that ran to completion.
                IsLoaded = true;
            }
        }

        /// <summary>
        /// Dims the previously selected dot, brightens the new one and moves the carousel there.
        /// selectedIndex must be a valid dot index. Selecting the current dot again dims it and
        /// then restores it to full opacity.
        /// </summary>
        void selectDot(int selectedIndex)
        {
            var currentImage = this.content_Dots.Children[selectedIndex] as Image;
            (this.content_Dots.Children[currentSelectedIndex] as Image).Opacity = 0.5;

            currentImage.Opacity = 1;
            this.carouselProducts.Position = selectedIndex;

            currentSelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Creates one 10x10 dot per random product, each with its index as BindingContext and a
        /// tap handler. Dots other than selectedIndex start at half opacity. With no products, the
        /// dot area stays empty.
        /// </summary>
        void populateCarouselDots(int selectedIndex)
        {
            content_Dots.Children.Clear();
            if (randomProducts != null)
            {
                currentSelectedIndex = selectedIndex;
                var index = 0;
                foreach (var item in randomProducts)
                {
                    var image = new Image
                    {
                        BindingContext = index,
                        Source = EmbeddedImage.getImageSource("pointSelected.png"),
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 10,
                        WidthRequest = 10,
                        Margin = new Thickness(2)
                    };
                    var recognizer = new TapGestureRecognizer();
                    recognizer.Tapped += selectCarouseImage_Tapped;
                    image.GestureRecognizers.Add(recognizer);
                    if (selectedIndex != index)
                    {
                        image.Opacity = 0.5;
                    }
                    content_Dots.Children.Add(image);

                    index++;
                }
            }
        }
    }
}

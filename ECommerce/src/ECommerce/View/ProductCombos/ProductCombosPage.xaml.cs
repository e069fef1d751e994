/*
 * Loads a product combo by its code and shows it: labels, an HTML description, a row of variant
 * thumbnails and a two-column grid of its component products. From there the user can add it to
 * the cart or wish list, share it, recommend it or ask the seller. OnAppearing drives loadCombo,
 * and InAnotherProcess serves two purposes: it blocks a second load while one runs, and when a
 * navigation handler sets it, it skips the reload once on return. The page's BindingContext is one
 * reused ItemCartCombo; quantity Entry controls in the grid bind to each component's Quantity,
 * which the add-to-cart handler later reads. A search bar runs autocomplete lookups through a
 * BackgroundWorker and pushes search results onto the NavigationPage three parents up.
 */
using ECommerce.Behaviors;
using ECommerce.CustomControl;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.Extensions;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using ECommerce.Model;
using ECommerce.View.Gallery;
using ECommerce.View.Products;
using ECommerce.View.ShoppingCart;
using FFImageLoading.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.ProductCombos
{
    public partial class ProductCombosPage : ContentPage

    {
        #region events 
        /// <summary>
        /// Flipped by search_Clicked to show or hide the search bar, set true by the image and
        /// share handlers, and reset to false by every OnAppearing.
        /// </summary>
        public bool InOtherPage { get; set; } = false;
        /// <summary>
        /// The last combo fetched, or null before the first successful load; populateProductDetail
        /// reads ComboIsModifiable from this field, not from its parameter, so it must be assigned
        /// first.
        /// </summary>
        ProductVM combo;
        /// <summary>
        /// Code of the combo on screen; a variant tap replaces it, and the wish list, recommend and
        /// ask-seller calls all send it.
        /// </summary>
        string ComboCode;
        /// <summary>
        /// One instance for the page's lifetime: loadCombo only swaps its Combo, and
        /// btn_addToCar_Clicked checks its Quantity before inserting.
        /// </summary>
        ItemCartCombo itemCart = new ItemCartCombo();
        /// <summary>
        /// True while loadCombo runs, and also set by iconCart_Clicked and comboImage_Tapped so
        /// that the next OnAppearing clears it instead of reloading.
        /// </summary>
        private bool InAnotherProcess = false;
        public delegate void SelectedPage();
        /// <summary>
        /// Assigned in the constructor to selectedPageEvent, whose body is empty, so invoking it
        /// has no effect.
        /// </summary>
        public SelectedPage selectedPage;

        #endregion
        /// <summary>
        /// Stores the combo code but does not fetch it; the first fetch happens in OnAppearing.
        /// </summary>
        public ProductCombosPage(string cityName, string image, string icon, string comboId)
        {

            InitializeComponent();
            Title = cityName;
            Icon = icon;
            ImageCity.Source = image;
            ComboCode = comboId;
            selectedPage = new SelectedPage(selectedPageEvent);
            // The suggestion collection is bound to the list once here; later lookups only clear
            // and refill it, so the list keeps the same source.
            itemsSearch = new System.Collections.ObjectModel.ObservableCollection<string>();
            list_ViewAutoComplete.ItemsSource = itemsSearch;
            workerSearch = new System.ComponentModel.BackgroundWorker();
            workerSearch.DoWork += new System.ComponentModel.DoWorkEventHandler(workerSearch_DoWork);
            // Cancellation support lets txt_search_TextChanged call CancelAsync on a running
            // lookup.
            workerSearch.WorkerSupportsCancellation = true;
        }




        /// <summary>
        /// The frame's BindingContext is the ComboVariantsVM attached in ShowVariants. Tapping the
        /// variant already shown does nothing. Otherwise the code is switched and OnAppearing is
        /// called directly to reload. If InAnotherProcess is set at that moment, that call only
        /// clears the flag and shows no new data.
        /// </summary>
        private void ComboVariant_Tapped(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            var item = frame.BindingContext as ComboVariantsVM;
            if (item != null && !ComboCode.Equals(item.ComboCode))
            {
                ComboCode = item.ComboCode;
                OnAppearing();
            }
        }

        private void selectedPageEvent()
        {

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Back from the photo or the share sheet, as DescriptionPage does: the search toggle starts over.
            InOtherPage = false;
            if (!InAnotherProcess)
            {
                await loadCombo();
            }
            else
            {
                // Back from the photo or the cart: only that one return skips the load.
                InAnotherProcess = false;
            }
        }


        /// <summary>
        /// Order: the guard flag is set, the loader is shown, the controls that depend on sign-in
        /// are set, the combo is fetched, and then everything is rebuilt. A null result leaves the
        /// previous content on screen, but the flag and loader are still cleared.
        /// </summary>
        private async Task loadCombo()
        {
            if (!InAnotherProcess)
            {
                InAnotherProcess = true;
                Function.showLoading(true, "pleaseWait", true);
                // The recommend button is only for signed-in users. The email entry for questions
                // is only shown to guests, but it is prefilled for signed-in users because
                // btn_Ask_Clicked validates txt_EmailUser in both cases.
                btn_recommendProduct.IsVisible = AppSettings.User.IsAuthenticated;
                txt_EmailUser.IsVisible = !AppSettings.User.IsAuthenticated;
                if (AppSettings.User.IsAuthenticated)
                {
                    txt_EmailUser.Text = AppSettings.User.Email;
                }

                combo = await Renberen.Api.ProductCombos.GetProductCombo(ComboCode);
                if (combo != null)
                {
                    // Cleared before a new web view is added, so repeated loads do not stack
                    // descriptions.
                    sl_ContentDesciption.Children.Clear();
                    itemCart.Combo = combo;
                    // Set after Combo is assigned, so bindings on the page see the newly loaded
                    // combo.
                    BindingContext = itemCart;
                    lbl_productName.Text = combo.ProductName;
                    lbl_ComboCode.Text = combo.ProductCode;
                    // Resource links are relative and get the UrlS3 prefix; an empty link falls
                    // back to the embedded placeholder.
                    img_ComboProduct.Source = string.IsNullOrEmpty(combo.ResourceLink) ? EmbeddedImage.getImageSource("noimage.png") : AppSettings.UrlS3 + combo.ResourceLink;
                    lbl_price.Text = $"{AppSettings.Business.MainCurrencySymbol} {combo.Price}";
                    lbl_InStock.Text = combo.Quantity > 0 ? AppResources.Extensions.Resources.GetString("inStock") : AppResources.Extensions.Resources.GetString("unavailable");
                    sl_ContentDesciption.Children.Add(new CustomWebView
                    {
                        Margin = new Thickness(20, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Source = new HtmlWebViewSource() { Html = combo.ProductDescription ?? "" }
                    });
                    // Hidden first so that ShowVariants turns it back on only when this combo has
                    // variants.
                    scrollContentVariant.IsVisible = false;
                    ShowVariants(combo);
                    populateProductDetail(combo);

                    // Cart options need stock on the combo and on at least one component. For
                    // example, Quantity 3 with every component out of stock still hides them.
                    if (combo.Quantity > 0 && combo.ComboDetail != null && combo.ComboDetail.Count > 0 && comboInStock(combo.ComboDetail))
                    {
                        lbl_titleProductDetail.IsVisible = true;
                        content_OptionsCart.IsVisible = true;
                    }
                    else
                    {
                        content_OptionsCart.IsVisible = false;
                        lbl_titleProductDetail.IsVisible = false;
                    }
                }
                InAnotherProcess = false;
                Function.showLoading(false, "", true);
            }
        }

        /// <summary>
        /// Rebuilds the thumbnail row from scratch. Each frame carries its variant as
        /// BindingContext for ComboVariant_Tapped. ComboVariants is read without a null check, so
        /// it must be a list, though it may be empty.
        /// </summary>
        private void ShowVariants(ProductVM combo)
        {
            content_Variants.Children.Clear();
            if (combo != null)
            {
                if (combo.ComboVariants.Count > 0)
                {
                    scrollContentVariant.IsVisible = true;
                    foreach (var variant in combo.ComboVariants)
                    {
                        var gestureImage = new TapGestureRecognizer { };
                        var image = new CachedImage
                        {
                            DownsampleToViewSize = true,
                            HeightRequest = 100,
                            Aspect = Aspect.AspectFit,
                            Source = string.IsNullOrEmpty(variant.ComboResourceLink) ? EmbeddedImage.getImageSource("noimage.png") : AppSettings.UrlS3 + variant.ComboResourceLink,
                            LoadingPlaceholder = "picture.png"
                        };

                        var frame = new Frame
                        {
                            Content = image,
                            Margin = 3,
                            Padding = 0,
                            HasShadow = GeneralViews.HasShadow(),
                            BackgroundColor = Color.Green,
                            BindingContext = variant
                        };
                        gestureImage.Tapped += ComboVariant_Tapped;
                        frame.GestureRecognizers.Add(gestureImage);
                        content_Variants.Children.Add(frame);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one component is in stock, and false for an empty list or when
        /// none are.
        /// </summary>
        private bool comboInStock(List<ComboDetailVM> comboDetail)
        {
            bool inStock = false;
            if (comboDetail.Count > 0)
            {
                foreach (var item in comboDetail)
                {
                    if (item.ProductFCInStock)
                    {
                        return true;
                    }
                }
            }
            return inStock;
        }

        /// <summary>
        /// Non-modifiable combos are inserted with a null map. Modifiable ones send a map from
        /// component code to quantity, built from the Quantity values the grid's Entry controls
        /// wrote through their two-way bindings.
        /// </summary>
        private async void btn_addToCar_Clicked(object sender, EventArgs e)
        {
            Function.showLoading(true, "loading", true);
            var inserted = new Tuple<bool, string>(false, string.Empty);
            Dictionary<string, int> combos = new Dictionary<string, int>();

            // A zero or negative quantity stops here with a warning; this is the only branch that
            // hides the loader itself.
            if (itemCart.Quantity > 0)
            {
                if (!itemCart.Combo.ComboIsModifiable)
                {
                    inserted = await Cart.insertComboToCart(itemCart, null);
                }
                else
                {

                    // Example: components A (in stock, 2), B (in stock, 0) and C (out of stock)
                    // give the map {A: 2}. ProductFCCode must be unique among the included
                    // components, or Dictionary.Add throws.
                    foreach (var item in itemCart.Combo.ComboDetail.Where(x => x.ProductFCInStock == true))
                    {
                        if (item.Quantity > 0)
                        {
                            combos.Add(item.ProductFCCode, item.Quantity);
                        }
                    }
                    inserted = await Cart.insertComboToCart(itemCart, combos);
                }
                // Only the success flag is read; the Item2 text of the result is not shown here.
                if (inserted.Item1)
                {//agregado correctamente
                    Function.showSuccess("addedToCart", true);
                    await GeneralViews.SetBadgeQuantityItemCart();
                }
                else
                {//error
                    Function.showError("notAddedToCar", true);
                }
            }
            else
            {
                await this.DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("zeroQuantity"), "Ok");
                Function.showLoading(false, "", true);
            }

        }

        /// <summary>
        /// Calls loadCombo directly, so a tap during a running load is ignored by its guard.
        /// </summary>
        private async void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            await loadCombo();
        }

        private void search_Clicked(object sender, EventArgs e)
        {
            InOtherPage = !InOtherPage;
            content_SearhBar.IsVisible = InOtherPage;
        }

        /// <summary>
        /// Setting InAnotherProcess means that coming back from the cart does not reload the combo.
        /// The cart is pushed onto the NavigationPage found three parents up.
        /// </summary>
        private void iconCart_Clicked(object sender, EventArgs e)
        {
            InAnotherProcess = true;
            ShoppingCartPage cart = new ShoppingCartPage(AppResources.Extensions.Resources.GetString("cart"), "", "shoppingcart.png", Parent.Parent.Parent as NavigationPage);
            XNavigationPage cartNavPage = new XNavigationPage(cart) { BarTextColor = Color.FromHex("#f4f4f4"), BarBackgroundColor = Color.FromHex("#007fc4") };
            cartNavPage.SetTabColor(Color.FromHex("#007fc4"));
            (Parent.Parent.Parent as NavigationPage).PushAsync(cart);
        }

        /// <summary>
        /// The search button and the Completed event of the entry run the same search.
        /// </summary>
        private async void btn_Buscar_Clicked(object sender, EventArgs e)
        {
            await searchProduct();
        }

        private async void txt_search_Completed(object sender, EventArgs e)
        {
            await searchProduct();
        }

        /// <summary>
        /// The image inherits its ComboDetailVM from the frame it sits in. A one-image gallery
        /// opens modally at index 0. InAnotherProcess makes the return skip the reload.
        /// </summary>
        private void comboImage_Tapped(object sender, EventArgs e)
        {
            var image = sender as CachedImage;
            var item = image.BindingContext as ComboDetailVM;
            var imgs = new List<ImageSource>();
            InAnotherProcess = true;
            image.IsEnabled = false;
            InOtherPage = true;
            imgs.Add(AppSettings.UrlS3 + item.ProductFCResourceLink);
            Navigation.PushModalAsync(new GalleryPage(imgs, Parent.Parent.Parent as NavigationPage, 0));
            image.IsEnabled = true;
        }

        /// <summary>
        /// Adds the current ComboCode to the wish list. The message in the result's Item2 is shown
        /// with false as the second argument, while the fixed keys elsewhere pass true.
        /// </summary>
        private async void btn_addToWishlist_Clicked(object sender, EventArgs e)
        {
            GeneralViews.Animation(sender as Button, 100);
            Function.showLoading(true, "pleaseWait", true);
            var result = await Renberen.Api.WishList.InsertWish(ComboCode);
            if (result.Item1)
            {
                Function.showSuccess(result.Item2, false);
            }
            else
            {
                Function.showError(result.Item2, false);
            }
        }

        /// <summary>
        /// Only shows the recommend panel; sending happens in btn_recommend_Clicked.
        /// </summary>
        private void btn_recommendProduct_Clicked(object sender, EventArgs e)
        {
            content_Recommend.IsVisible = true;
        }

        private void btn_Cancel_Clicked(object sender, EventArgs e)
        {
            content_Recommend.IsVisible = false;
        }

        /// <summary>
        /// The button is disabled during the request to block repeated taps, and it is re-enabled
        /// after every branch. Checks run in order: empty, then email format, then the API call.
        /// The panel closes only on success.
        /// </summary>
        private async void btn_recommend_Clicked(object sender, EventArgs e)
        {
            btn_recommend.IsEnabled = false;
            if (!string.IsNullOrEmpty(txt_email.Text))
            {
                if (Function.validateEmail(txt_email.Text))
                {
                    if (await ProductsApi.postRecommend(ComboCode, txt_email.Text))
                    {
                        Function.showSuccess("productRecommend", true);
                        content_Recommend.IsVisible = false;
                    }
                    else
                    {
                        Function.showError("errorProcess", true);
                    }
                }
                else
                {
                    Function.showError("invalidEmail", true);
                }

            }
            else
            {
                // The emptyField text is a format string that gets the localized word for email
                // inserted.
                Function.showError(string.Format(AppResources.Extensions.Resources.GetString("emptyField"), AppResources.Extensions.Resources.GetString("email")), false);
            }
            btn_recommend.IsEnabled = true;
        }

        private void btn_AskSeller_Clicked(object sender, EventArgs e)
        {
            content_AskSeller.IsVisible = true;
        }

        private void btn_Cancel_AskSeller_Clicked(object sender, EventArgs e)
        {
            content_AskSeller.IsVisible = false;
        }

        /// <summary>
        /// Both fields are required and the email format is always checked. Signed-in users send
        /// only the question, while guests also send the typed email. Each early return re-enables
        /// the button first.
        /// </summary>
        private async void btn_Ask_Clicked(object sender, EventArgs e)
        {
            bool result = false;
            btn_Ask.IsEnabled = false;
            if (string.IsNullOrEmpty(txt_question.Text) || string.IsNullOrEmpty(txt_EmailUser.Text))
            {
                Function.showError(AppResources.Extensions.Resources.GetString("allFields"), false);
                btn_Ask.IsEnabled = true;
                return;
            }
            if (!Function.validateEmail(txt_EmailUser.Text))
            {
                Function.showError(AppResources.Extensions.Resources.GetString("invalidEmail"), false);
                btn_Ask.IsEnabled = true;
                return;
            }
            if (AppSettings.User.IsAuthenticated)
            {
                result = await ProductsApi.PostAskSellerQuestion(ComboCode, txt_question.Text);
            }
            else
            {
                result = await ProductsApi.PostAskSellerQuestionWithoutAuth(txt_EmailUser.Text, ComboCode, txt_question.Text);
            }
            if (result)
            {
                Function.showSuccess("questionSent", true);
                content_AskSeller.IsVisible = false;
            }
            else
            {
                Function.showError("errorProcess", true);
            }
            btn_Ask.IsEnabled = true;
        }

        /// <summary>
        /// The share link is ShareProductUrl, then "=", then the product code; for a code C1 it
        /// ends in "=C1". The HTML description is turned into plain text, and a null combo gives
        /// empty strings.
        /// </summary>
        private async void btn_shared_Clicked(object sender, EventArgs e)
        {
            GeneralViews.Animation(sender as Button, 200);
            InOtherPage = true;
            btn_shared.IsEnabled = false;
            var options = new ShareOptions
            {
                ChooserTitle = combo?.ProductName ?? ""
            };
            var message = new ShareMessage { Url = $"{AppSettings.ShareProductUrl}={combo?.ProductCode}", Title = combo?.ProductName ?? "", Text = combo?.ProductDescription?.HtmlToString() ?? "" };
            await CrossShare.Current.Share(message, options);
            btn_shared.IsEnabled = true;
        }

        /// <summary>
        /// Suggestions shown under the search bar; workerSearch_DoWork refills it on the main
        /// thread.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> itemsSearch;
        private System.ComponentModel.BackgroundWorker workerSearch;
        /// <summary>
        /// The clear button shows whenever the trimmed text is non-empty. When the change came from
        /// picking a suggestion, no lookup runs, and isSelected is cleared so the next keystroke
        /// searches again. Otherwise pending results are marked stale and a new lookup starts only
        /// for more than two characters: "sho" searches, while "sh" hides the list.
        /// </summary>
        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txt_search.Text?.Trim()))
            {
                btn_ClearSearch.IsVisible = true;
            }
            else
            {
                btn_ClearSearch.IsVisible = false;
            }

            if (!isSelected)
            {
                isCancelSearch = true;
                if (workerSearch.IsBusy)
                {
                    workerSearch.CancelAsync();
                }
                // CancelAsync only asks the worker to stop, so if it is still busy, this keystroke
                // starts no lookup and hides the list instead.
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
            isSelected = false;
        }

        private void btn_ClearSearch_Clicked(object sender, EventArgs e)
        {
            txt_search.Text = string.Empty;
        }

        /// <summary>
        /// Raised by each keystroke and lowered when a new lookup starts; the worker's callback
        /// checks it so late results are dropped.
        /// </summary>
        private bool isCancelSearch = false;
        /// <summary>
        /// Set just before a chosen suggestion is written into the entry, so the TextChanged event
        /// that follows does not search again.
        /// </summary>
        private bool isSelected = false;
        /// <summary>
        /// The flag must be set before the text changes, because setting Text raises TextChanged at
        /// once.
        /// </summary>
        private void list_ViewAutoComplete_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            isSelected = true;
            txt_search.Text = e.SelectedItem as string;
            list_ViewAutoComplete.IsVisible = false;
        }

        /// <summary>
        /// Because this handler is async void, the worker counts as finished once it reaches its
        /// first await. IsBusy is therefore rarely true for long, and overlapping requests are
        /// sorted out by the checks inside the main-thread callback.
        /// </summary>
        private async void workerSearch_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!isCancelSearch)
            {
                var text = txt_search.Text;
                // Asks for page 1 of suggestions for the text captured when the lookup started.
                var AutoComplete = await ProductsApi.AutoComplete(text, 1);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Checked again after the await because a keystroke during the request sets
                    // isCancelSearch, and that result must not replace the list.
                    // The text is compared too: a newer lookup lowers the flag again, and an older
                    // answer that comes after it is stale.
                    if (!isCancelSearch && text == txt_search.Text)
                    {
                        itemsSearch.Clear();
                        AutoComplete.ForEach(x => { itemsSearch.Add(x); });
                        // The list height fits the rows: 4 suggestions with a RowHeight of 40 give
                        // 160.
                        list_ViewAutoComplete.HeightRequest = (list_ViewAutoComplete.ItemsSource as System.Collections.ObjectModel.ObservableCollection<string>).Count * list_ViewAutoComplete.RowHeight;
                        list_ViewAutoComplete.IsVisible = true;
                    }
                });
            }
            else
            {
                // A lookup canceled before it started only hides the list.
                Device.BeginInvokeOnMainThread(() => list_ViewAutoComplete.IsVisible = false);
            }
        }

        /// <summary>
        /// Searches page 1 for the typed text and opens a results page only when something was
        /// found; a null or empty result just hides the loader.
        /// </summary>
        private async Task searchProduct()
        {
            list_ViewAutoComplete.IsVisible = false;
            Function.showLoading(true, "pleaseWait", true);
            var products = await ProductsApi.searchProducts(txt_search.Text, 1);
            var navigation = Parent.Parent.Parent as NavigationPage;
            if (products != null && products.Count > 0)
            {
                await navigation.PushAsync(new ProductsPage(products)
                {
                    Nav = navigation,
                    Title = AppResources.Extensions.Resources.GetString("searchResult"),
                });
            }
            Function.showLoading(false, "", true);

        }

        /// <summary>
        /// Builds a grid with two equal columns and places components in pairs by index / 2. For
        /// example, 5 components group as [0,1], [2,3] and [4], giving 3 rows with the last cell in
        /// column 0. Each call replaces the previous grid.
        /// </summary>
        private void populateProductDetail(ProductVM comboDetail)
        {
            sl_productDetail.Children.Clear();
            var gridcomboDetail = new Grid();

            gridcomboDetail.RowSpacing = 1;
            gridcomboDetail.ColumnSpacing = 1;
            var column = new ColumnDefinition();
            column.Width = new GridLength(1, GridUnitType.Star);
            gridcomboDetail.ColumnDefinitions.Add(column);
            column = new ColumnDefinition();
            column.Width = new GridLength(1, GridUnitType.Star);
            gridcomboDetail.ColumnDefinitions.Add(column);

            var items = comboDetail.ComboDetail.Select((x, index) => new { x, index }).GroupBy(x => x.index / 2).Select(x => x.Select(y => y.x).ToList()).ToList();
            int column_ind = 0;
            int row_ind = 0;
            foreach (var item in items)
            {
                column_ind = 0;
                foreach (var x in item)
                {
                    var productFCImage = new CachedImage();
                    var productFCName = new Label();
                    var productFrame = new StackLayout();
                    var stackQuantity = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                    var productFCQuantity = new Label();
                    var titleQuantity = new Label();
                    var titlePrice = new Label();
                    var productFrom = new Label();
                    var gestureImage = new TapGestureRecognizer();
                    gestureImage.Tapped += comboImage_Tapped;

                    gridcomboDetail.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    // Outer edges get a margin of 2 and inner edges 1 (left, top, right, bottom).
                    // The top-left cell gets (2,2,1,1) and a cell in the right column of the last
                    // row gets (1,1,2,2).
                    productFrame.Margin = new Thickness(column_ind == 0 ? 2 : 1, row_ind == 0 ? 2 : 1, column_ind == 0 ? 1 : 2, row_ind == items.Count - 1 ? 2 : 1);
                    productFrame.BindingContext = x;
                    productFrame.BackgroundColor = Color.White;

                    productFCName.Text = x.productFCName;
                    productFCName.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    productFCName.HorizontalTextAlignment = TextAlignment.Center;

                    productFCImage.DownsampleToViewSize = true;
                    productFCImage.HeightRequest = 50;
                    productFCImage.WidthRequest = 50;
                    productFCImage.Source = string.IsNullOrEmpty(x.ProductFCResourceLink) ? EmbeddedImage.getImageSource("noimage.png") : AppSettings.UrlS3 + (x.ProductFCResourceLink);
                    productFCImage.GestureRecognizers.Add(gestureImage);

                    titleQuantity.Text = $"{ AppResources.Extensions.Resources.GetString("quantity")} : ";
                    titleQuantity.VerticalOptions = LayoutOptions.CenterAndExpand;
                    titleQuantity.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    stackQuantity.Children.Add(titleQuantity);
                    // There are three layouts. An out-of-stock component shows only "unavailable".
                    // An in-stock component of a fixed combo shows its set ComboDetailQuantity in
                    // bold. An in-stock component of a modifiable combo shows a price and a
                    // numeric entry of up to 4 digits, bound two-way to Quantity.
                    if (x.ProductFCInStock)
                    {
                        if (!combo.ComboIsModifiable)
                        {
                            productFCQuantity.Text = x.ComboDetailQuantity.ToString();
                            productFCQuantity.VerticalOptions = LayoutOptions.CenterAndExpand;
                            productFCQuantity.HorizontalOptions = LayoutOptions.StartAndExpand;
                            productFCQuantity.FontAttributes = FontAttributes.Bold;
                            productFCQuantity.TextColor = Color.FromHex("#5f5f5f");
                            stackQuantity.Children.Add(productFCQuantity);
                        }
                        else
                        {
                            Entry productQuantity = new Entry();
                            titlePrice.Text = $"{AppResources.Extensions.Resources.GetString("price")}: {AppSettings.Business.MainCurrencySymbol} {x.ProductFCPrice}";
                            titlePrice.VerticalOptions = LayoutOptions.CenterAndExpand;
                            titlePrice.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            titlePrice.FontAttributes = FontAttributes.Bold;
                            titlePrice.TextColor = Color.FromHex("#5f5f5f");
                            productQuantity.VerticalOptions = LayoutOptions.CenterAndExpand;
                            productQuantity.HorizontalOptions = LayoutOptions.FillAndExpand;
                            productQuantity.HorizontalTextAlignment = TextAlignment.Center;
                            productQuantity.Keyboard = Keyboard.Numeric;
                            productQuantity.SetBinding(Entry.TextProperty, "Quantity", BindingMode.TwoWay);
                            productQuantity.Behaviors.Add(new EntryLengthValidatorBehavior { Type = EntryLengthValidatorBehavior.TypeEntry.OnlyNumber, MaxLength = 4 });
                            // The starting quantity is 1, or 0 when AllowedAmountForCombo is 0.
                            // Every rebuild resets what the user typed to this value.
                            x.Quantity = (x.AllowedAmountForCombo == 0) ? 0 : 1;
                            stackQuantity.Children.Add(productQuantity);
                        }
                    }
                    else
                    {
                        productFrom.Text = AppResources.Extensions.Resources.GetString("unavailable");
                        productFrom.VerticalOptions = LayoutOptions.CenterAndExpand;
                        productFrom.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        productFrom.FontAttributes = FontAttributes.Bold;
                        productFrom.TextColor = Color.FromHex("#008a00");
                        // Removes the "quantity :" title so only the unavailable text remains.
                        stackQuantity.Children.Clear();
                        stackQuantity.Children.Add(productFrom);
                    }

                    productFrame.Children.Add(productFCName);
                    productFrame.Children.Add(productFCImage);
                    // The price label is added for every component of a modifiable combo, but its
                    // text is set only in the in-stock branch, so out-of-stock cells get an empty
                    // label there.
                    if (combo.ComboIsModifiable)
                    {
                        productFrame.Children.Add(titlePrice);
                    }
                    productFrame.Children.Add(stackQuantity);

                    gridcomboDetail.Children.Add(productFrame);
                    Grid.SetRow(productFrame, row_ind);
                    // The column index moves on after each cell and is reset per pair, while the
                    // row index moves on once per pair.
                    Grid.SetColumn(productFrame, column_ind++);

                }
                row_ind++;
            }
            sl_productDetail.Children.Add(gridcomboDetail);
        }
    }
}

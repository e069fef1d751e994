/*
 * Shows one product's detail page. It fetches the product by code and fills the image carousel and
 * its dots, price rows, rating, HTML description, related products and variant selectors. It also
 * handles the page's actions: cart, wish list, share, gallery, guide download, recommendation,
 * questions to the seller, and a search box with autocomplete. OnAppearing drives every load, and
 * the InOtherPage flag decides whether a reappearance reloads or only resets. Choosing a variant,
 * colour or related product changes productCode and then goes through OnAppearing again. ResetAll
 * runs before each fill, so rows and children from the previous product are cleared rather than
 * added to.
 */
using ECommerce.CustomControl;
using ECommerce.Extensions;
using ECommerce.Model;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ECommerce.CustomControl.XTabbedPage;

namespace ECommerce.View.ProductDescription
{
    public partial class DescriptionPage : XNativeBasePageView
    {
        /// <summary>
        /// Code of the product being shown; variant taps and selections overwrite it before the
        /// page reloads through OnAppearing.
        /// </summary>
        private string productCode;
        /// <summary>
        /// Recreated on every load in OnAppearing; it builds the related-products strip and raises
        /// events when the user leaves through it.
        /// </summary>
        GeneralViews generic;
        /// <summary>
        /// Re-entry guard for LoadProduct: it is true while a fetch is in progress, so a second
        /// refresh or appearance during that time is ignored.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// When true, the next OnAppearing skips loading and only clears the flag. Handlers set it
        /// before opening a modal, share sheet or other page, so returning to this page does not
        /// refetch the product.
        /// </summary>
        private bool InOtherPage;
        /// <summary>
        /// Index of the carousel dot currently drawn at full opacity. It is kept across reloads and
        /// passed back into PopulateCarouselDots.
        /// </summary>
        private int currentSelectedIndex;
        /// <summary>
        /// Cart line for the shown product, rebuilt on each load with Quantity 1 and bound to
        /// sl_car, so the quantity stepper edits it directly.
        /// </summary>
        ItemCart itemCart;
        public SelectedPage selectedPage;
        /// <summary>
        /// Starts as an empty instance and is replaced by each successful fetch. A failed fetch
        /// (null) leaves the previous value in place.
        /// </summary>
        Renberen.Entidades.ProductVM product = new Renberen.Entidades.ProductVM();
        /// <summary>
        /// Set true on each keystroke so that a running autocomplete lookup drops its answer. It is
        /// set false only when a new lookup is started.
        /// </summary>
        private bool isCancelSearch;
        /// <summary>
        /// Set by choosing an autocomplete suggestion, so the TextChanged that follows does not
        /// start another lookup. TextChanged clears it afterwards.
        /// </summary>
        private bool isSelected;
        BackgroundWorker workerSearch;
        /// <summary>
        /// Suggestions shown in list_ViewAutoComplete; its count also sizes the list height.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<string> itemsSearch;
        /// <summary>
        /// cityName becomes the page title and image the header image; _productCode is the first
        /// product to load when the page appears.
        /// </summary>
        public DescriptionPage(string cityName, string image, string icon, string _productCode)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            ImageCity.Source = image;
            productCode = _productCode;
            currentSelectedIndex = 0;
            // Hooks the public delegate to an empty handler, so invoking selectedPage does nothing
            // in this page.
            selectedPage = selectedPageEvent;

            // The list is bound once here. Later updates only clear and refill this same
            // collection.
            itemsSearch = new System.Collections.ObjectModel.ObservableCollection<string>();
            list_ViewAutoComplete.ItemsSource = itemsSearch;
            workerSearch = new BackgroundWorker();
            workerSearch.DoWork += workerSearch_DoWork;
            // Cancellation must be enabled, because TextChanged calls CancelAsync while the worker
            // is busy.
            workerSearch.WorkerSupportsCancellation = true;
        }

        void selectedPageEvent()
        {
        }
        /// <summary>
        /// Loads the product unless the page is coming back from a screen it opened itself. Variant
        /// handlers also call this method directly to reload with a new productCode.
        /// </summary>
        protected override void OnAppearing()
        {
            if (!InOtherPage)
            {
                base.OnAppearing();
                // Expects the NavigationPage three parents up, so GeneralViews and related
                // products push onto that stack.
                generic = new GeneralViews((Parent.Parent.Parent as NavigationPage));
                // Handlers are removed before being added so that each one is attached only once.
                generic.SelectedProductEvent -= selectedProdut;
                generic.ShowViewMoreEvent -= viewMoreEvent;

                generic.SelectedProductEvent += selectedProdut;
                generic.ShowViewMoreEvent += viewMoreEvent;
                LoadProduct();
            }

            // Cleared in both branches, so only the first appearance after leaving the page is
            // skipped.
            InOtherPage = false;
        }

        /// <summary>
        /// GeneralViews is opening a list of products; flagging it keeps the return from reloading
        /// this page.
        /// </summary>
        private void viewMoreEvent(object sender, List<ProductVM> products)
        {
            InOtherPage = true;
        }

        /// <summary>
        /// GeneralViews is opening another product; the flag keeps the return from reloading this
        /// page.
        /// </summary>
        private void selectedProdut(object sender, ProductVM product)
        {
            InOtherPage = true;
        }

        /// <summary>
        /// Carga las imagenes del producto o imagenes por defecto en caso de no estar disponibles
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void productImage_BindingContextChanged(object sender, EventArgs e)
        {
            // The binding context is the whole image list, and the carousel's current position
            // picks the entry. For example, at position 2 it uses images[2].ResourceLink.
            var imageView = sender as FFImageLoading.Forms.CachedImage;
            List<ProductImagesVM> images = imageView.BindingContext as List<ProductImagesVM>;
            // The placeholder is set first, so it stays when the list is null or indexing throws.
            imageView.Source = EmbeddedImage.getImageSource("noimage.png");
            if (images != null)
            {
                try
                {
                    // An out-of-range position throws, and the catch below swallows it, leaving
                    // the placeholder.
                    if (!string.IsNullOrEmpty(images[carouselProductImage.Position]?.ResourceLink))
                    {
                        // Relative resource links are made absolute by prefixing the storage base
                        // URL from AppSettings.
                        imageView.Source = AppSettings.UrlS3 + images[carouselProductImage.Position].ResourceLink;
                    }
                    else
                    {
                        imageView.Source = EmbeddedImage.getImageSource("noimage.png");
                    }
                }
                catch (Exception) { }
            }

        }

        /// <summary>
        /// Agrega un producto a la lista de deseos 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void wishListImage_Tapped(object sender, EventArgs e)
        {
            FFImageLoading.Forms.CachedImage imageLoading = sender as FFImageLoading.Forms.CachedImage;
            // Ignores taps while the scale animation from an earlier tap is still running, so
            // repeated taps during the pulse do not send duplicate wish-list requests.
            if (!imageLoading.AnimationIsRunning("ScaleTo"))
            {
                Function.showLoading(true);
                await AddToWishList();
                // The three scale steps (1, then 0.8, then back to 1) make a short pulse that runs
                // only after the server request has finished.
                await imageLoading.ScaleTo(1, 150, Easing.CubicInOut);
                await imageLoading.ScaleTo(0.8, 100, Easing.SinInOut);
                await imageLoading.ScaleTo(1, 150, Easing.SpringIn);
            }
        }

        /// <summary>
        /// Este metodo se usa para abrir el producto asociado a la variante
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void open_ImageByVariants(object sender, EventArgs e)
        {
            // Opens the product of the tapped variant box. Nothing is reloaded when the box
            // already belongs to the shown product.
            Function.showLoading(true);
            var sl = sender as CustomStackLayout;
            var _custom = sl.BindingContext as ProductCustomFieldsVariantVM;
            if (!productCode.Equals(_custom.ProductCode))
            {
                // Marks the tapped box with a border before the reload replaces the variant
                // controls.
                sl.Thickness = 1;
                sl.ColorThickness = Color.FromHex("#e47911");
                productCode = _custom.ProductCode;
                // If InOtherPage is still true at this point, the call only clears the flag, and
                // the product loads on the next appearance.
                OnAppearing();
            }
            Function.showLoading(false);
        }

        /// <summary>
        /// Este metodo se usa para abrir la ventana de variantes del producto actual
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void open_Variants(object sender, EventArgs e)
        {
            // The binding context is the variant list that createVariantsControl set for one
            // attribute.
            var sl = sender as StackLayout;
             List<ProductCustomFieldsVariantVM> variants = sl.BindingContext as List<ProductCustomFieldsVariantVM>;
            // The layout is disabled while the modal is being pushed and enabled again at the end,
            // even when there is nothing to show.
            sl.IsEnabled = false;
            if (variants != null)
            {
                // Set before the modal opens so that closing it does not reload the product by
                // itself.
                InOtherPage = true;
                if (variants != null && variants.Count > 0)
                { 
                    ECommerce.Variants.VariantsPage variantsPage = new ECommerce.Variants.VariantsPage(variants);
                    // Choosing a variant stores its product code and calls OnAppearing. If
                    // InOtherPage is still set then, that call only clears it, and the load comes
                    // with the next appearance.
                    variantsPage.variantSelectedEvent += (ProductCustomFieldsVariantVM arg) =>
                    {
                        productCode = arg.ProductCode;
                        OnAppearing();
                    };
                    Navigation.PushModalAsync(variantsPage);
                }
            }
            sl.IsEnabled = true;
        }

        /// <summary>
        /// Agrega este producto al carrito de compras
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btn_addToCar_Clicked(System.Object sender, System.EventArgs e)
        {
            // Adds itemCart with the quantity from the stepper. Quantity 0 shows a warning and
            // sends no request.
            GeneralViews.Animation(sender as Xamarin.Forms.View, 100);
            if (itemCart.Quantity > 0)
            {
                Function.showLoading(true);
                // The result is a tuple whose first item reports success. Only on success is the
                // cart badge count refreshed.
                var item = await Cart.inserCart(itemCart);
                if (item.Item1)
                {
                    Function.showSuccess("addedToCart");
                    await GeneralViews.SetBadgeQuantityItemCart();
                }
                else
                {
                    Function.showError("notAddedToCar");
                }
            }
            else
            {
                await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("zeroQuantity"), "Ok");
            }
        }

        /// <summary>
        /// Agrega este producto a la lista de deseos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_addToWishlist_Clicked(object sender, EventArgs e)
        {
            GeneralViews.Animation(sender as Xamarin.Forms.View, 100);
            await AddToWishList();
        }


        /// <summary>
        /// Comparte el producto con las aplicaciones instaladas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_shared_Clicked(object sender, EventArgs e)
        {
            // Flagged before opening the system share sheet so that coming back does not refetch
            // the product. The button stays disabled until sharing returns, which blocks a second
            // share sheet.
            GeneralViews.Animation(sender as Button, 200);
            InOtherPage = true;
            btn_shared.IsEnabled = false;

            var options = new Plugin.Share.Abstractions.ShareOptions
            {
                ChooserTitle = product?.ProductName ?? ""
            };

            // The link is the configured share URL followed by "=" and the product code. For
            // example, a setting "X" and code "P1" give "X=P1". The HTML description is turned
            // into plain text for the share body.
            var message = new Plugin.Share.Abstractions.ShareMessage
            {
                Url = $"{AppSettings.ShareProductUrl}={product?.ProductCode}",
                Title = product?.ProductName ?? "",
                Text = (product?.ProductDescription).HtmlToString() ?? ""
            };

            await Plugin.Share.CrossShare.Current.Share(message, options);
            btn_shared.IsEnabled = true;
        }

        /// <summary>
        /// Recarga el producto actual
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            // Reloads the current productCode. This does nothing while a load is already running,
            // because of the isRefreshing guard.
            LoadProduct();
        }

        /// <summary>
        /// Llama a la ventana del carrito de compra
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconCart_Clicked(object sender, EventArgs e)
        {
            // The cart page gets the NavigationPage three parents up and is pushed onto that same
            // stack.
            ShoppingCart.ShoppingCartPage shoppingCart = new ShoppingCart.ShoppingCartPage(AppResources.Extensions.Resources.GetString("cart"),
                                                  "",
                                                  "shoppingcart.png",
                                                  Parent.Parent.Parent as NavigationPage);

            // An XNavigationPage is built around the cart page to set the bar and tab colours. The
            // page pushed on the next line is the cart page itself.
            new XNavigationPage(shoppingCart){ BarTextColor = Color.FromHex("#f4f4f4"), BarBackgroundColor = Color.FromHex("#007fc4")}.SetTabColor(Color.FromHex("#007fc4"));
            (Parent.Parent.Parent as NavigationPage).PushAsync(shoppingCart);
        }

        /// <summary>
        /// Abre la galeria del producto, al tocar alguna de las imagenes del carrucel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void productImage_Tapped(object sender, EventArgs e)
        {
            // Builds the gallery list in the same order as product.Images, with the placeholder
            // for entries that have no link. The index of the tapped image is the gallery's start
            // position.
            List<ImageSource> image = new List<ImageSource>();
            ProductImagesVM img = (sender as FFImageLoading.Forms.CachedImage).BindingContext as ProductImagesVM;
            int count = 0;
            int pos = 0;
            if (product != null)
            {
                if (product.Images != null && product.Images.Count > 0)
                {
                    foreach (ProductImagesVM item in product.Images)
                    {
                        if (!string.IsNullOrEmpty(item.ResourceLink))
                        {
                            image.Add(AppSettings.UrlS3 + item.ResourceLink);
                        }
                        else
                        {
                            image.Add(EmbeddedImage.getImageSource("noimage.png"));
                        }

                        // Compared with ==. When no entry matches, pos stays 0 and the gallery
                        // opens at its first image.
                        if (item == img)
                        {
                            // For example, tapping the third image in the list gives pos 2.
                            pos = count;
                        }

                        count++;
                    }
                }
            }

            // Flagged so that closing the gallery modal does not reload the product.
            InOtherPage = true;
            Navigation.PushModalAsync(new Gallery.GalleryPage(image, Parent.Parent.Parent as NavigationPage, pos));
        }


        /// <summary>
        /// Anima los puntos del carrusel de imagenes, cada ves que avanza la imagen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void carouselProductImage_PositionSelected(object sender, PositionChangedEventArgs e)
        {
            // Brightens the dot at the new position and dims the one recorded in
            // currentSelectedIndex.
            int position = e.CurrentPosition;
            try
            {
                // If the position has no matching dot, the indexer throws and the catch ignores
                // it. This happens with the single placeholder slide shown when the product has no
                // images, because no dots are built.
                Image image = content_Dots.Children[position] as Image;
                if (image != null)
                {
                    Image imageCurrent = content_Dots.Children[currentSelectedIndex] as Image;
                    if (imageCurrent != null)
                    {
                        image.Opacity = 1;
                        imageCurrent.Opacity = 0.5;
                        // The index is updated only after both dots are found, so a failed lookup
                        // leaves the old selection in place.
                        currentSelectedIndex = position;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Busca un producto dependiendo del texto a buscar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btn_Buscar_Clicked(System.Object sender, System.EventArgs e)
        {
            // The button and the keyboard's completed action share the same search path.
            await searchProduct();
        }

        private async void txt_search_Completed(object sender, EventArgs e)
        {
            await searchProduct();
        }
        /// <summary>
        /// Runs a full search for the box text and opens the results page. It hides the suggestion
        /// list first so that it does not cover the loading indicator.
        /// </summary>
        private async Task searchProduct()
        {
            list_ViewAutoComplete.IsVisible = false;
            Function.showLoading(true, "pleaseWait");
            // Requests results page 1 only.
            var products = await ProductsApi.searchProducts(txt_search.Text, 1);
            NavigationPage nav = Parent.Parent.Parent as NavigationPage;
            if (products != null)
            {
                // A null result or an empty list opens no page; the loading indicator is still
                // hidden afterwards.
                if (products.Count > 0)
                {
                    await nav.PushAsync(new ECommerce.View.Products.ProductsPage(products) { Nav = nav, Title = AppResources.Extensions.Resources.GetString("searchResult") });
                }
            }
            Function.showLoading(false);
        }

        /// <summary>
        /// Muestra el buscador
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void search_Clicked(object sender, EventArgs e)
        {
            InOtherPage = !InOtherPage;
            content_SearhBar.IsVisible = InOtherPage;
        }

        /// <summary>
        /// Descarga la guia de producto disponible, se usa en instrumentos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_DownloadGuide_Clicked(object sender, EventArgs e)
        {
            // Holds the guide's relative path that LoadProduct stored as binding context. The
            // download URL is the storage base URL plus that path.
            var guide = btn_DownloadGuide.BindingContext as string;
            GeneralViews.Animation(btn_DownloadGuide, 100);
            // Products without a guide have this button hidden by LoadProduct. The empty check
            // also stops a download when the binding context is missing.
            if (!string.IsNullOrEmpty(guide))
            {
                var dwManager = CrossDownloadManager.Current;
                var file = dwManager.CreateDownloadFile(AppSettings.UrlS3 + guide);
                dwManager.Start(file, true);
            }
        }

        /// <summary>
        /// Recomendar este producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_recommendProduct_Clicked(object sender, EventArgs e)
        {
            // Opens the recommendation panel. The button is visible only to authenticated users,
            // as set by ResetAll.
            content_Recommend.IsVisible = true;
        }

        /// <summary>
        /// Cancela la recomendacion del producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Cancel_Clicked(object sender, EventArgs e)
        {
            content_Recommend.IsVisible = false;
        }

        /// <summary>
        /// Recomienda el producto, este envia un email y notificacion push a cada suscrito en este producto 
        /// para comunicar que alguien le tiene recomendado este producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_recommend_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled for the whole request and is re-enabled at the end of
            // every branch, which blocks duplicate submissions.
            btn_recommend.IsEnabled = false;
            // The checks run in order: empty text shows the formatted emptyField message, a
            // malformed address shows invalidEmail, and only a valid address is sent.
            if (!string.IsNullOrEmpty(txt_email.Text))
            {
                if (Function.validateEmail(txt_email.Text))
                {
                    // Sends the recommendation for the current productCode to the given address.
                    // The panel closes only when this reports success.
                    var recommend = await ProductsApi.postRecommend(productCode, txt_email.Text);
                    if (recommend)
                    {
                        Function.showSuccess("productRecommend");
                        content_Recommend.IsVisible = false;
                    }
                    else
                    {
                        Function.showError("errorProcess");
                    }
                }
                else
                {
                    Function.showError("invalidEmail");
                }
            }
            else
            {
                Function.showError(string.Format(AppResources.Extensions.Resources.GetString("emptyField"),AppResources.Extensions.Resources.GetString("email")), false);
            }
            btn_recommend.IsEnabled = true;
        }

        /// <summary>
        /// Pregunta al vendedor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_AskSeller_Clicked(object sender, EventArgs e)
        {
            content_AskSeller.IsVisible = true;
        }

        /// <summary>
        /// Oculta la opcion de preguntarle al vendedor en la vista
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Cancel_AskSeller_Clicked(object sender, EventArgs e)
        {
            content_AskSeller.IsVisible = false;
        }

        /// <summary>
        /// Realiza la pregunta al vendedor que corresponde a este producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_Ask_Clicked(object sender, EventArgs e)
        {
            bool result = false;
            if (string.IsNullOrEmpty(txt_question.Text) || string.IsNullOrEmpty(txt_EmailUser.Text))
            {
                Function.showError(AppResources.Extensions.Resources.GetString("allFields"), false);
                return;
            }

            if (!Function.validateEmail(txt_EmailUser.Text))
            {
                Function.showError(AppResources.Extensions.Resources.GetString("invalidEmail"), false);
                return;
            }

            Function.showLoading(true, "pleaseWait");
            // Signed-in users send the question with their session. Anonymous users send their
            // typed email with the question.
            if (AppSettings.User.IsAuthenticated)
            {
                result = await ProductsApi.PostAskSellerQuestion(productCode, txt_question.Text);
            }
            else
            {
                result = await ProductsApi.PostAskSellerQuestionWithoutAuth(txt_EmailUser.Text, productCode, txt_question.Text);
            }

            // The loading indicator is hidden before the result message is shown.
            Function.showLoading(false);
            if (result)
            {
                Function.showSuccess("questionSent");
                content_AskSeller.IsVisible = false;
            }
            else
            {
                Function.showError("errorProcess");
            }
        }

        /// <summary>
        /// Limpia el texto del buscador
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ClearSearch_Clicked(object sender, EventArgs e)
        {
            // Clearing the text raises TextChanged, which hides the clear button and the
            // suggestion list.
            txt_search.Text = string.Empty;
        }

        /// <summary>
        /// Cuando se cambia el texto pregunta por el autocomplete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {

            // The clear button is shown only when the text has something other than whitespace.
            if (!string.IsNullOrEmpty(txt_search.Text?.Trim()))
            {
                btn_ClearSearch.IsVisible = true;
            }
            else
            {
                btn_ClearSearch.IsVisible = false;
            }

            // Skipped once after a suggestion is picked, because that change is not user typing.
            if (!isSelected)
            {
                // Raised first so that any lookup already in progress drops its result.
                isCancelSearch = true;
                if (workerSearch.IsBusy)
                {
                    workerSearch.CancelAsync();
                }

                // Lookups start from 3 characters and only when the worker is idle. For example,
                // "ab" hides the list and "abc" starts a lookup.
                if ((txt_search.Text?.Length ?? 0) > 2 && !workerSearch.IsBusy)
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

        /// <summary>
        /// Asigna el texto seleccionado del autocomplete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void list_ViewAutoComplete_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Set before the text changes, because setting Text raises TextChanged synchronously.
            isSelected = true;
            txt_search.Text =  e.SelectedItem as string;
            list_ViewAutoComplete.IsVisible = false;
        }

        /// <summary>
        /// Ejecuta el worker para obtener las sugerencias de busqueda
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void workerSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!isCancelSearch)
            {
                // The text is captured before the request so that the answer can be compared with
                // the box's text when it arrives.
                var text = txt_search.Text;
                // Requests suggestions for page 1 of the captured text.
                var AutoComplete = await ProductsApi.AutoComplete(text, 1);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Checked again on the main thread, because the text may have changed while
                    // the request was running.
                    // The text is compared too: a newer lookup lowers the flag again, and an older
                    // answer that comes after it is stale.
                    if (!isCancelSearch && text == txt_search.Text)
                    {
                        itemsSearch.Clear();
                        AutoComplete.ForEach(x => {
                            itemsSearch.Add(x);
                        });
                        // Sizes the list to fit every suggestion. For example, 4 suggestions with
                        // a row height of 40 give a height of 160.
                        list_ViewAutoComplete.HeightRequest = (list_ViewAutoComplete.ItemsSource as System.Collections.ObjectModel.ObservableCollection<string>).Count * list_ViewAutoComplete.RowHeight;
                        list_ViewAutoComplete.IsVisible = true;
                    }
                });
            }
            else
            {
                // A cancelled run only makes sure the list is hidden.
                Device.BeginInvokeOnMainThread(() => list_ViewAutoComplete.IsVisible = false);
            }
        }


        /// <summary>
        /// Abre la ventana de chat de WhatsApp con un mensaje precargado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void open_WhatsApp_Tapped(object sender, EventArgs e)
        {
            string url = "https://api.whatsapp.com/send?phone=";
            // Builds a WhatsApp send link to the first configured business number with a fixed
            // percent-encoded message. When no number is configured, the null-conditional chain
            // leaves the phone part empty.
            Function.OpenApp(url+AppSettings.BusinessPhone?.FirstOrDefault()?.Whatsapp+ "&text=%C2%A1Hola!%20Podr%C3%ADa%20brindarme%20m%C3%A1s%20informaci%C3%B3n");
        }

        /// <summary>
        /// Carga los productos con sus datos en pantalla
        /// </summary>
        async void LoadProduct()
        {
            // Fetches productCode and rebuilds every section of the page. A call made while a load
            // is in progress returns at once.
            if (!isRefreshing)
            {
                try
                {
                    isRefreshing = true;
                    Function.showLoading(true, "loading");
                    product = await ProductsApi.getProduct(productCode);
                    // A null product stops here without ResetAll, so the page keeps showing
                    // whatever it showed before.
                    if (product == null)
                    {
                        Function.showLoading(false);
                        isRefreshing = false;
                        return;
                    }
                    ResetAll();
                    // Each load starts the cart line at quantity 1, whatever was chosen before.
                    itemCart = new ItemCart() { Product = product, Quantity = 1 };
                    sl_car.BindingContext = itemCart; 
                    if (string.IsNullOrEmpty(product.productGuide))
                    {
                        btn_DownloadGuide.IsVisible = false;
                    }
                    else
                    {
                        btn_DownloadGuide.BindingContext = product.productGuide;
                        btn_DownloadGuide.IsVisible = true;
                    }

                    // Sorting in descending order of Featured puts featured images first, and the
                    // carousel and gallery both use this order.
                    product.Images = product.Images?.OrderByDescending(x => x.Featured).ToList();

                    carouselProductImage.ItemTemplate = new DataTemplate(CarouselImageItemTemplate);
                    // With no images, the carousel gets a single empty entry, and the item
                    // template shows the placeholder image for it.
                    carouselProductImage.ItemsSource = (product.Images != null && product.Images.Count > 0) ? product.Images : new List<ProductImagesVM>() { new ProductImagesVM() };
                    PopulateCarouselDots(currentSelectedIndex);
                    // With stock, the stepper's maximum is the stock count. With none, Quantity is
                    // forced to 1 and InStock to false, so the label reads unavailable.
                    if (product.Quantity > 0)
                    {
                        step_Cant.Maximum = product.Quantity;
                        if (product.Quantity > 1)
                        {
                            step_Cant.Value = 1;
                        }
                    }
                    else
                    {
                        product.Quantity = 1;
                        product.InStock = false;
                    }

                    lbl_InStock.Text = product.InStock ? AppResources.Extensions.Resources.GetString("inStock") : AppResources.Extensions.Resources.GetString("unavailable");
                    lbl_Codigo.Text = $"      {AppResources.Extensions.Resources.GetString("code")} : {product.ProductCode}      ";
                    productName.Text = product.ProductName;
                    SetDescription();
                    SetRating();
                    // A discount adds three rows: the struck price, the offer, and the saving with
                    // its percentage. For example, Price 200 and DiscountValue 150 give a saving
                    // of 50, and the percentage text is 100 minus 75, which is 25 %.
                    if (product.WithDiscount)
                    {
                        addPrices($"{AppResources.Extensions.Resources.GetString("price")} : ", product.Price, true);
                        addPrices($"{AppResources.Extensions.Resources.GetString("offer")} : ", product.DiscountValue, false);
                        addPrices($"{AppResources.Extensions.Resources.GetString("youSave")} : ", product.Price - product.DiscountValue, false, $"( {100 - Math.Round((product.DiscountValue / product.Price) * 100, 2)} % )");
                    }
                    else
                    {
                        addPrices($"{AppResources.Extensions.Resources.GetString("price")} : ", product.Price, false);
                    }

                    if (product.Related != null && product.Related.Count > 0)
                    {
                        // Related products are drawn by GeneralViews into sl_relatedProducts,
                        // which ResetAll cleared before this point.
                        generic.ProductsViewer(product.Related, AppResources.Extensions.Resources.GetString("relatedProducts"), sl_relatedProducts);
                    }

                    AddVariants();

                    // These three were hidden or disabled by ResetAll and are shown again only
                    // after the page is filled.
                    scrollView.IsEnabled = true;
                    sl_car.IsVisible = true;
                    lbl_InStock.IsVisible = true;
                }
                catch (Exception ex)
                {
                    // Any exception while loading or filling the page shows the check-connection
                    // message.
                    await DisplayAlert("", AppResources.Extensions.Resources.GetString("checkInternetConnection"), "Ok");
                }
                // The loading indicator and the guard are reset on both success and failure, so
                // the next refresh can run.
                Function.showLoading(false);
                isRefreshing = false;
            }
        }

        /// <summary>
        /// Crea un item donde su source es la imagen del array
        /// </summary>
        private object CarouselImageItemTemplate()
        {
            Frame frame = new Frame();
            StackLayout sl = new StackLayout();
            FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage() { DownsampleToViewSize = true };
            image.HeightRequest = 250;
            image.HorizontalOptions = LayoutOptions.Center;
            image.VerticalOptions = LayoutOptions.Center;
            image.Aspect = Aspect.AspectFit;
            image.LoadingPlaceholder = "picture.png";
            var tap = new TapGestureRecognizer();
            // Each slide is tappable and opens the gallery at that image.
            tap.Tapped += productImage_Tapped;
            image.GestureRecognizers.Add(tap);
            image.BindingContextChanged += (object sender, EventArgs e) =>
            {
                var imag = sender as FFImageLoading.Forms.CachedImage;
                ProductImagesVM imgs = imag.BindingContext as ProductImagesVM;
                if (imgs != null)
                {
                    if (!string.IsNullOrEmpty(imgs.ResourceLink))
                    {
                        imag.Source = AppSettings.UrlS3 + imgs.ResourceLink;
                    }
                    else
                    {
                        imag.Source = EmbeddedImage.getImageSource("noimage.png");
                    }
                }
                else
                {
                    imag.Source = EmbeddedImage.getImageSource("noimage.png");
                }
            };

            // A binding on ResourceLink is also set here. The BindingContextChanged handler above
            // builds the full URL when the context changes.
            image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ResourceLink");
            frame.Margin = 2;
            frame.Padding = 0;
            frame.HasShadow = GeneralViews.HasShadow();
            frame.CornerRadius = 0;
            sl.Children.Add(image);
            frame.Content = sl;
            return frame;
        }

        /// <summary>
        /// Imprime la descripcion del producto
        /// </summary>
        void SetDescription()
        {
            // A new web view replaces the old one on each load, so the description container holds
            // only one view. A null description renders as an empty page.
            var webContent = new CustomWebView();
            sl_ContentDesciption.Children.Clear();
            webContent.Margin = new Thickness(20,0,0,0);
            webContent.HorizontalOptions = LayoutOptions.FillAndExpand;
            webContent.Source = new HtmlWebViewSource() { Html = product.ProductDescription ?? "" };
            sl_ContentDesciption.Children.Add(webContent);
        }

        /// <summary>
        /// Agrega este producto a la lista de deseos en el server
        /// </summary>
        /// <returns></returns>
        private async Task AddToWishList()
        {
            // Result tuple: the first item is success, the second is the message passed to the
            // success or error toast.
            var response = await Renberen.Api.WishList.InsertWish(productCode);
            if (response.Item1)
            {
                Function.showSuccess(response.Item2, false);
            }
            else
            {
                Function.showError(response.Item2, false);
            }
        }

        /// <summary>
        /// Evento para abrir una variante de este producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void layoutColor_tapped(object sender, EventArgs e)
        {
            // The layout's binding context is the product code to open. The page reloads through
            // OnAppearing, and InOtherPage decides whether that happens now.
            var ly = sender as StackLayout;
            GeneralViews.Animation(ly, 100);
            productCode = ly.BindingContext as string;
            OnAppearing();
        }

        /// <summary>
        /// Imprime los puntos del carrusel de imagenes, dependiendo de las imagenes disponibles
        /// </summary>
        /// <param name="selectedIndex"></param>
        private void PopulateCarouselDots(int selectedIndex)
        {
            // One dot per product image, each dimmed to 0.5 except the one at selectedIndex. Null
            // or empty Images leaves no dots.
            content_Dots.Children.Clear();
            if (product != null && product.Images != null)
            {
                currentSelectedIndex = selectedIndex;
                int i = 0;
                foreach (var image in product.Images)
                {
                    Image dotImage = new Image();
                    dotImage.BindingContext = i;
                    dotImage.Source = EmbeddedImage.getImageSource("pointSelected.png");
                    dotImage.HorizontalOptions = LayoutOptions.Center;
                    dotImage.HeightRequest = 10;
                    dotImage.WidthRequest = 10;
                    dotImage.Opacity = (selectedIndex != i) ? 0.5 : dotImage.Opacity;
                    content_Dots.Children.Add(dotImage);
                    i += 1;
                }
            }
        }

        /// <summary>
        /// Obtiene el rating promedio de este producto
        /// </summary>
        /// <returns></returns>
        double GetRating()
        {
            // Average of the comments' Points, or 0 when there are none. For example, points 4, 5
            // and 3 give 4.0.
            double result = 0;
            if (product != null && product.Comments != null && product.Comments.Count > 0)
            {
                result = (double)product.Comments.Average(x => x.Points);
            }

            return result;
        }

        /// <summary>
        /// Asigna en pantalla los rating del producto
        /// </summary>
        void SetRating()
        {
            content_Rating.Children.Clear();
            // Renders the average as rating icons at size 20. The container is cleared first, so
            // each reload shows only one rating row.
            StackLayout sl = GeneralViews.BindRating(GetRating(),20) as StackLayout;
            sl.HorizontalOptions = LayoutOptions.Start;
            content_Rating.Children.Add(sl);
        }

        /// <summary>
        /// Asigna el precio
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <param name="underline"></param>
        void addPrices(string text, decimal value, bool underline, string extraText = "")
        {
            // Appends one label-and-value row to sl_Price. ResetAll clears sl_Price, so rows do
            // not pile up across reloads.
            StackLayout sl = new StackLayout();
            Label label = new Label();
            CustomLabel labelValue = new CustomLabel();
            sl.Orientation = StackOrientation.Horizontal;
            sl.Padding = new Thickness(30, 0, 0, 0);
            label.TextColor = Color.FromHex("#4b4b4b");
            label.Text = text;
            label.FontAttributes = FontAttributes.Bold;
            label.VerticalOptions = LayoutOptions.Center;
            labelValue.TextColor = Color.FromHex("#3a3a3a");
            // The value reads as the currency symbol, the amount, and the optional extra text,
            // separated by spaces.
            labelValue.Text = $"{AppSettings.Business.MainCurrencySymbol} {value.ToString()} {extraText}";
            labelValue.FontSize = 16;
            labelValue.FontAttributes = FontAttributes.Bold;
            labelValue.Underline = underline;
            labelValue.VerticalOptions = LayoutOptions.Center;
            sl.Children.Add(label);
            sl.Children.Add(labelValue);
            sl_Price.Children.Add(sl);
        }


        /// <summary>
        /// Asigna las variantes del producto
        /// </summary>
        void AddVariants()
        {
            // Builds one selector for each attribute name. The options for later attributes are
            // narrowed by the values the shown product has for earlier ones.
            Dictionary<string, List<ProductCustomFieldsVariantVM>> groups = new Dictionary<string, List<ProductCustomFieldsVariantVM>>();
            List<string> customValues = new List<string>();
            List<ProductCustomFieldsVariantVM> variants = new List<ProductCustomFieldsVariantVM>();

            sl_variants.Children.Clear();
            if (product != null && product.CustomFields != null && product.CustomFields.Count > 0)
            {
                // Groups the custom fields by product code, so each key holds every attribute
                // value of one product.
                product.CustomFields.ToList().ForEach(_fields =>
                {
                    if (!groups.ContainsKey(_fields.ProductCode))
                    {
                        groups.Add(_fields.ProductCode, new List<ProductCustomFieldsVariantVM>() { _fields });
                    }
                    else
                    {
                        groups[_fields.ProductCode].Add(_fields);
                    }
                });

                // Attribute names are visited in order of first appearance. customValues gathers
                // the shown product's values for each attribute already handled.
                foreach (var variant in product.CustomFields
                    .Select(x => x.CustomName)
                    .Distinct()
                    .ToList())
                {
                    List<ProductCustomFieldsVariantVM> variantGrouped = new List<ProductCustomFieldsVariantVM>();
                    foreach (var items in groups.Keys)
                    {
                        groups[items].ToList().ForEach(g => {
                            // For the first attribute, every product contributes its values. For
                            // later attributes, a product contributes only when the filter matches
                            // on one of its fields.
                            if (customValues.Count > 0)
                            {

                                // Since && binds tighter than ||, this is: (one value chosen so
                                // far and this field's value contains it as a substring) or (the
                                // attribute matches and more than one of this product's fields
                                // hold chosen values). Example: P1 Red/M (shown), P2 Blue/M and P3
                                // Red/L. With Red chosen, the Size options come from P1 and P3
                                // only: M and L.
                                if (customValues.Any(g.CustomValue.Contains) && customValues.Count <= 1 || product.CustomFields.Where(j => j.ProductCode.Equals(g.ProductCode) && g.CustomName.Equals(variant) && customValues.Contains(j.CustomValue)).ToList().Count > 1)
                                {
                                    // A product can be added once for each of its fields, so
                                    // duplicates come in here and are removed after the loop.
                                    variantGrouped.AddRange(product.CustomFields.Where(j => j.ProductCode.Equals(g.ProductCode) && j.CustomName.Equals(variant)).ToList());
                                }
                            }
                            else
                            {
                                variantGrouped.AddRange(product.CustomFields.Where(j => j.ProductCode.Equals(g.ProductCode) && j.CustomName.Equals(variant)).ToList());
                            }
                        });
                    }
                    
                    // Records the shown product's value for this attribute, which narrows the next
                    // attributes.
                    customValues.AddRange(variantGrouped.Where(x => x.ProductCode.Equals(product.ProductCode) && x.CustomName.Equals(variant)).Select(x => x.CustomValue).Distinct());
                    // Keeps only this attribute's entries and removes duplicates with
                    // CustomFieldsValueComparer.
                    variantGrouped = variantGrouped.Where(x => x.CustomName.Equals(variant))?.Distinct(new CustomFieldsValueComparer())?.ToList();
                    variants.AddRange(variantGrouped);
                    // An attribute with no options left after filtering gets no selector.
                    if (variantGrouped != null && variantGrouped.Count > 0)
                    {
                        createVariantsControl(variantGrouped);
                    }
                }

                if (variants.Count > 0)
                {
                    variants = variants.Distinct(new CustomFieldsProductCodeComparer()).ToList();
                }
                sl_variants.IsVisible = true;
            }
            else
            {
                // Products without custom fields have the variants container removed from its
                // parent layout, not only hidden.
                sl_contentDescription.Children.Remove(sl_variants);
            }
        }

        /// <summary>
        /// Crea una vista con las variantes por producto
        /// </summary>
        /// <param name="variants"></param>
        void createVariantsControl(List<ProductCustomFieldsVariantVM> variants)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += open_Variants;

            Label lbl_Name = new Label();
            lbl_Name.TextColor = Color.FromHex("#5f5f5f");
            lbl_Name.FontAttributes = FontAttributes.Bold;
            lbl_Name.Text = variants.FirstOrDefault()?.CustomName ?? "Variante";
            lbl_Name.Margin = new Thickness(20, 0, 0, 0);
            var sl_varContent = new CustomStackLayout();
            sl_varContent.Orientation = StackOrientation.Horizontal;
            sl_varContent.Color = Color.Transparent;
            sl_varContent.BackgroundColor = Color.Transparent;
            sl_varContent.BindingContext = variants;
            sl_varContent.GestureRecognizers.Add(tap);
            sl_varContent.Thickness = 1;
            sl_varContent.ColorThickness = Color.FromHex("#5f5f5f");

            var _arrow = new Image();
            _arrow.Source = EmbeddedImage.getImageSource("downArrow.png");
            _arrow.WidthRequest = 15;
            _arrow.HeightRequest = _arrow.WidthRequest;
            _arrow.Margin = new Thickness(15, 5, 5, 5);

            var currentVariant = new Label();
            currentVariant.TextColor = Color.FromHex("#333333");
            currentVariant.HorizontalTextAlignment = TextAlignment.Start;
            // Finds the shown product's own value for this attribute. It is empty when the product
            // has no field with that name.
            currentVariant.Text = product.CustomFields.Find(x => x.ProductCode.Equals(product.ProductCode) && x.CustomName.Equals(variants.FirstOrDefault()?.CustomName))?.CustomValue;
            currentVariant.Margin = new Thickness(10);
            currentVariant.HorizontalOptions = LayoutOptions.StartAndExpand;
            currentVariant.FontAttributes = FontAttributes.Bold;

            sl_variants.Children.Add(lbl_Name);
            sl_varContent.Children.Add(_arrow);
            sl_varContent.Children.Add(currentVariant);
            sl_variants.Children.Add(sl_varContent);
        }

        /// <summary>
        /// Vuelve a asignarle los valores a los campos
        /// </summary>
        void ResetAll()
        {
            sl_car.IsVisible = false;
            sl_Price.Children.Clear();
            scrollView.IsEnabled = false;
            sl_relatedProducts.Children.Clear();
            lbl_InStock.IsVisible = false;
            sl_variants.IsVisible = false;
            btn_recommendProduct.IsVisible = AppSettings.User.IsAuthenticated;
            txt_EmailUser.IsVisible = !AppSettings.User.IsAuthenticated;
            // Signed-in users get their account email in the hidden field, which lets
            // btn_Ask_Clicked pass its required-field and email checks.
            if (AppSettings.User.IsAuthenticated) { txt_EmailUser.Text = AppSettings.User.Email; }
        }

        /// <summary>
        /// Delegado  que redirecciona a este producto, de similares, etc..
        /// </summary>
        public delegate void SelectedPage();
    }
}

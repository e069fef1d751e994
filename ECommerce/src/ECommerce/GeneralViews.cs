/*
 * Builds Xamarin.Forms views in code for a shopping app: product and combo sections, each with a
 * title, divider lines, up to five rows and a "show more" label, plus shared helpers for dividers,
 * a loading spinner, star ratings, empty-state screens, the cart badge and tap animations. The
 * section builders append their layout to a caller-supplied StackLayout and fade it in. Each row
 * keeps its item in BindingContext, so the tap handlers read the item back from the sender and
 * push a page onto the NavigationPage in nav. Subscribers to ShowViewMoreEvent and
 * SelectedProductEvent are notified before that push. Instance methods navigate through nav, so
 * callers that tap-navigate should build the class with the NavigationPage constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Metodo = Renberen.Api;
using Renberen.Entidades;
using Xamarin.Forms.Xaml;
using System.Net;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using ECommerce.Extensions;


namespace ECommerce
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class GeneralViews
    {
        /// <summary>
        /// Raised by ShowMore_Tapped with the full list about to be shown, just before the products
        /// page is pushed.
        /// </summary>
        public event showViewMoredelegate ShowViewMoreEvent;
        /// <summary>
        /// Raised by Product_tapped with the tapped row's ProductVM, just before the detail or
        /// combo page is pushed.
        /// </summary>
        public event selectedProduct SelectedProductEvent;
        public delegate void showViewMoredelegate(object sender, List<ProductVM> products);
        public delegate void selectedProduct(object sender, ProductVM product);

        /// <summary>
        /// Target of every PushAsync in the tap handlers; the initializer's NavigationPage is
        /// replaced when the constructor taking a NavigationPage is used.
        /// </summary>
        public NavigationPage nav = new NavigationPage();
        public string title = string.Empty;

        public GeneralViews(NavigationPage nav)
        {
            this.nav = nav;
        }

        public GeneralViews()
        { }

        /// <summary>
        /// Returns true only on Android; hasShadow starts false and only the Android case changes
        /// it, so iOS and every other platform get false.
        /// </summary>
        public static bool HasShadow()
        {
            var hasShadow = false;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    hasShadow = false;
                    break;
                case Device.Android:
                    hasShadow = true;
                    break;
            }

            return hasShadow;
        }

        /// <summary>
        /// A one-unit-high grey line with 10-unit side margins; the section builders pass 0.5 so
        /// their separators are lighter than the default full opacity.
        /// </summary>
        public static BoxView CreateDivisorLine(double opacity = 1)
        {
            BoxView divider = new BoxView
            {
                Color = Color.FromHex("#b7b7b7"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10 , 0 ),
                Opacity = opacity
            };

            return divider;
        }

        /// <summary>
        /// Adds a running 40x40 spinner centred in content and returns it, so the caller can later
        /// hand the same instance to RemoveRotating.
        /// </summary>
        public static ActivityIndicator CreateIndicator(StackLayout content)
        {
            ActivityIndicator ac_Loading = new ActivityIndicator();
            var size = 40;
            ac_Loading.IsRunning = true;
            ac_Loading.HeightRequest = size;
            ac_Loading.WidthRequest = size;
            ac_Loading.VerticalOptions = LayoutOptions.CenterAndExpand;
            ac_Loading.HorizontalOptions = LayoutOptions.CenterAndExpand;
            content.Children.Add(ac_Loading);

            return ac_Loading;
        }

        /// <summary>
        /// Any exception thrown while removing the spinner is caught and ignored, so callers never
        /// see a failure from this call and the layout is left as it was.
        /// </summary>
        public static void RemoveRotating(StackLayout content, ActivityIndicator ac_Loading)
        {
            try
            {
                content.Children.Remove(ac_Loading);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Cargamos la cantidad de productos del carrito en el badge
        /// </summary>
        public static async Task SetBadgeQuantityItemCart()
        {
            // The count comes from Metodo.Cart.getItemCount and is passed to the platform
            // IMakeBadge service. If the call fails, or no service is registered and Get returns
            // null, the exception is swallowed and the badge keeps its previous value.
            try
            {
                int num = await Metodo.Cart.getItemCount();
                DependencyService.Get<ECommerce.IServices.IMakeBadge>().makeBagde(num, 2, Color.FromHex("#000000"));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions; with the
        /// default 200 ms the whole effect lasts about 400 ms.
        /// </summary>
        public static async void Animation(Xamarin.Forms.View image, uint length = 200)
        {
            // Skipped while a scale or fade is still running, so repeated taps don't stack
            // animations. The bounce and fade-out run together, then the view comes back; each
            // part takes length ms.
            if (image != null && !image.AnimationIsRunning("ScaleTo") && !image.AnimationIsRunning("FadeTo"))
            {
                await Task.WhenAll(image.ScaleTo(1.2, length, Easing.BounceOut), image.FadeTo(0, length));
                // The scale and fade back are started together and not awaited, so the method
                // returns while the view is still being restored.
                image.ScaleTo(1, length);
                image.FadeTo(1, length);
            }
        }

        /// <summary>
        /// RotateTo sets an absolute angle, so after the first call the view stays at 180 degrees
        /// and later calls have nothing left to turn unless Rotation is reset elsewhere.
        /// </summary>
        public async static Task AnimationRotating(Xamarin.Forms.View image, uint length = 200)
        {
            if (image != null && !image.AnimationIsRunning("ScaleTo"))
            {
                await image.RotateTo(180, length, Easing.BounceIn);
            }
        }

        /// <summary>
        /// Adds nothing when the list is null or empty. Otherwise builds the section in this order:
        /// title, divider, up to five product rows, divider and the "show more" label. It then adds
        /// the section to main_layout and fades it in from opacity 0.
        /// </summary>
        public void ProductsViewer(List<ProductVM> list_Products, string title, StackLayout main_layout)
        {
            //En este layout esta la cabecera y el listado del productos
            var general_layout = new StackLayout();
            //Este stack se usara para agrupar el titulo y el ver mas
            var title_layout = new StackLayout();

            if (list_Products != null && list_Products.Count > 0)
            {
                var label_head = new Label();
                var label_action = new Label();
                var tapped_action = new TapGestureRecognizer();
                // ShowMore_Tapped gets the list from this label's BindingContext and the page
                // title from its ClassId, both set below.
                tapped_action.Tapped += ShowMore_Tapped;

                general_layout.BackgroundColor = Color.White;
                general_layout.Padding = 3;
                general_layout.Opacity = 0;

                title_layout.Orientation = StackOrientation.Horizontal;
                title_layout.Padding = new Thickness(2);
                title_layout.HorizontalOptions = LayoutOptions.FillAndExpand;
                title_layout.VerticalOptions = LayoutOptions.Center;

                label_head.FontAttributes = FontAttributes.Bold;
                label_head.TextColor = Color.FromHex("#000000");
                label_head.FontSize = (16);
                label_head.Text = title;
                label_head.Margin = new Thickness(10.0);
                label_head.VerticalOptions = LayoutOptions.Center;               
                label_head.HorizontalOptions = LayoutOptions.Start;

                label_action.Text = AppResources.Extensions.Resources.GetString("showMore");
                label_action.TextColor = Color.FromHex("#773CAC");
                label_action.FontSize = (16);
                label_action.Margin = new Thickness(10.0);
                label_action.FontAttributes = FontAttributes.Bold;
                label_action.HorizontalOptions = LayoutOptions.FillAndExpand;
                label_action.HorizontalTextAlignment = TextAlignment.Start;
                label_action.BackgroundColor = Color.White;            
                label_action.VerticalOptions = LayoutOptions.Center;

                label_action.GestureRecognizers.Add(tapped_action);
                // ClassId carries the section title, which becomes the Title of the pushed
                // products page.
                label_action.ClassId = title;
                // The whole list goes here, including items past the first five, so the products
                // page can show every item.
                label_action.BindingContext = list_Products;


                general_layout.Children.Add(label_head);
                general_layout.Children.Add(CreateDivisorLine(0.5));
                // GetProducts appends rows straight into general_layout, so its return value is
                // not needed here.
                GetProducts(list_Products, general_layout);
                general_layout.Children.Add(CreateDivisorLine(0.5));
                general_layout.Children.Add(label_action);
                main_layout.Children.Add(general_layout);
                // Not awaited: the section appears at opacity 0 and reaches full opacity over 500
                // ms after this method returns.
                general_layout.FadeTo(1, 500);
            }
        }

        /// <summary>
        /// Appends at most five rows to content and returns that same layout. count is incremented
        /// before the test, so the sixth item makes it 6 and ends the loop.
        /// </summary>
        public Xamarin.Forms.View GetProducts(List<ProductVM> list_Product, StackLayout content)
        {
            if (list_Product != null && list_Product.Count > 0)
            {
                int count = 0;
             
                string description = string.Empty;

                foreach (var item in list_Product)
                {
                    if (++count > 5)
                    {
                        break;
                    }               
         
                    var label_discount = new ECommerce.CustomControl.CustomLabel();
                    var layout = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    var layout_child = new StackLayout() { VerticalOptions = LayoutOptions.Center, Padding = 3 };
                    var label_Name = new Label() { Text = item.ProductName, HorizontalOptions = LayoutOptions.Start, TextColor = Color.FromHex("#121212"), FontAttributes = FontAttributes.Italic, FontSize = 16, Margin = new Thickness(0, 0.0, 0.0, 0.0) };
                    var label_Description = new Label() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#5C5C5C") };                    

                    // The description goes through HtmlToString, is cut to 100 characters, gets "
                    // ..." appended whenever the stripped text is not empty, and is then
                    // HTML-decoded. A 250-character text shows its first 100 characters plus "
                    // ...", and a 40-character text shows all 40 plus " ...". Items with no
                    // description keep an empty label.
                    if (!string.IsNullOrEmpty(item.ProductDescription))
                    {
                        description = StringExtension.HtmlToString(item.ProductDescription);
                        label_Description.Text = WebUtility.HtmlDecode(description.Substring(0, Math.Min(100, description.Length)) + (description.Length <= 0 ? string.Empty : " ..."));
                    }
                    
                    // Ponemos el Precio
                    var _Label_Price = new ECommerce.CustomControl.CustomLabel() { Text = string.Format(AppResources.Extensions.Resources.GetString("price") + " : {0} {1}", Renberen.Entidades.AppSettings.Business.MainCurrencySymbol, item.Price), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#773CAC"), FontSize = 16 };

                    // With a discount, the list price is underlined and a second label shows the
                    // offer value. Without one, label_discount stays empty but is still added to
                    // the row.
                    if (item.WithDiscount)
                    {
                        _Label_Price.Underline = true;
                        label_discount.Text = string.Format(AppResources.Extensions.Resources.GetString("offer") + " : {0} {1}",
                                Renberen.Entidades.AppSettings.Business.MainCurrencySymbol, item.DiscountValue);
                        label_discount.HorizontalOptions = LayoutOptions.Start;
                        label_discount.FontAttributes = FontAttributes.Bold;
                        label_discount.TextColor = Color.FromHex("#773CAC");
                        label_discount.FontSize = 16;
                    }

                    // The image is decoded at 100x100. Its Source is not set here;
                    // Imageoptions_BindingContextChanged sets it when BindingContext is assigned
                    // below.
                    var _Image = new CachedImage
                    {
                        HeightRequest = 100,
                        WidthRequest = 100,
                        DownsampleHeight = 100,
                        DownsampleWidth = 100,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = 5,
                        Aspect = Aspect.AspectFit,
                        DownsampleToViewSize = true,
                        LoadingPlaceholder = "picture.png"
                    };

                    // The handler must be subscribed before BindingContext is set on the next
                    // line; in the reverse order the change event would fire unhandled and the
                    // image would get no Source.
                    _Image.BindingContextChanged += Imageoptions_BindingContextChanged;
                    _Image.BindingContext = item;

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += Product_tapped;
                    //A cada layout el cual esta nuestra product le pongo un Binding context y asi me es mas facil
                    //el poder sacarlo
                    layout.BindingContext = item;
                    // The recognizer is on the whole row, so in Product_tapped the sender is this
                    // row and its BindingContext is the item.
                    layout.GestureRecognizers.Add(tapGestureRecognizer);
                    layout_child.Children.Add(label_Name);
                    layout_child.Children.Add(label_Description);
                    layout_child.Children.Add(_Label_Price);
                    layout_child.Children.Add(label_discount);
                    layout.Children.Add(_Image);
                    layout.Children.Add(layout_child);
                    content.Children.Add(layout);
                }
            }

            return content;
        }

        /// <summary>
        /// The sender is the "show more" label. A List&lt;ProductVM&gt; context is used as is; any
        /// other context starts from an empty list. The label is disabled for the handler and
        /// re-enabled at the end, but PushAsync is not awaited, so it is enabled again as soon as
        /// navigation starts.
        /// </summary>
        private void ShowMore_Tapped(object sender, EventArgs e)
        {
            var content = sender as Xamarin.Forms.View;
            List<ProductVM> list_Products = content.BindingContext as List<ProductVM> ?? new List<ProductVM>();
            List<ProductCombosVM> list_CombosProducts = new List<ProductCombosVM>();
            content.IsEnabled = false;

            // For combo sections the cast above gives null, so list_Products is the fresh empty
            // list and is filled here from the combos.
            if (content.BindingContext is List<ProductCombosVM>)
            {
                list_CombosProducts = content.BindingContext as List<ProductCombosVM>;

                // Each combo becomes a ProductVM with ProductType "COMBO", which is the value the
                // switch in Product_tapped checks. Its name, price, code, description, images and
                // counts are copied, InStock is true only when ComboQuantity is above 0, and
                // fields with no combo counterpart get empty strings, zeros, empty lists or no
                // discount.
                if (list_CombosProducts != null)
                    list_Products.AddRange(list_CombosProducts.Select(productCombo => new ProductVM()
                    {
                        Active = productCombo.ComboIsActive,
                        Brand = string.Empty,
                        BusinessId = AppSettings.BusinessId,
                        CollectTax = productCombo.ComboCollectTax,
                        Color = string.Empty,
                        Comments = productCombo.Comments,
                        CreationDate = productCombo.ComboCreationDate,
                        CustomFields = new List<ProductCustomFieldsVariantVM>(),
                        DiscountValue = 0.00M,
                        GiftOptions = productCombo.ComboGiftOption,
                        GiftWrapPrice = productCombo.ComboGiftWrapPrice,
                        GrossWeight = 0.00M,
                        Height = 0.00M,
                        ImageAlternativeText = productCombo.ComboName,
                        ImageFileName = string.Empty,
                        ImageRedirectTo = productCombo.ComboRedirectTo,
                        Images = productCombo.Images,
                        InStock = productCombo.ComboQuantity > 0,
                        Length = 0.00M,
                        Model = string.Empty,
                        NetWeight = 0.00M,
                        Price = productCombo.ComboPrice,
                        ProductCode = productCombo.ComboCode,
                        ProductDescription = productCombo.ComboDescription,
                        productGuide = string.Empty,
                        ProductName = productCombo.ComboName,
                        Quantity = productCombo.ComboQuantity,
                        Related = new List<ProductVM>(),
                        ResourceLink = productCombo.ComboResourceLink,
                        ShowInFeatured = productCombo.ComboShowInFeatured,
                        Tags = productCombo.ComboTags,
                        UnitMeasureSize = string.Empty,
                        UnitMeasureWeight = string.Empty,
                        ViewsCount = productCombo.ComboViewsCount,
                        Width = 0.00M,
                        WithDiscount = false,
                        ComboDetail = productCombo.ComboDetail,
                        ProductType = "COMBO"
                    }));
            }

            // Only a non-empty list raises the event and opens the products page, so an empty
            // combo list leaves the screen unchanged.
            if (list_Products != null && list_Products.Count > 0)
            {
                ShowViewMoreEvent?.Invoke(sender, list_Products);
                // The products page gets the same list instance the event subscribers received.
                nav.PushAsync(new View.Products.ProductsPage(list_Products, nav) { Title = content.ClassId }, true);
            }

            content.IsEnabled = true;
        }

        /// <summary>
        /// The sender is a product row and data is its ProductVM. "COMBO" opens the combo tabbed
        /// page, while "PRODUCT" and any other value, including null, open the product detail page.
        /// Both are looked up by ProductCode.
        /// </summary>
        private void Product_tapped(object sender, EventArgs e)
        {
            var layout = sender as Xamarin.Forms.View;
            var data = layout.BindingContext as ProductVM;
            layout.IsEnabled = false;

            // Subscribers run before the switch, so they see the item before any page is pushed.
            SelectedProductEvent?.Invoke(sender, data);

            switch(data.ProductType)
            {
                case "COMBO":
                    nav.PushAsync(new View.ProductsComboTabbed.ProductsComboTabbedPage(data.ProductCode));
                    break;
                case "PRODUCT":
                    nav.PushAsync(new View.ProductDetail.ProductDetailPage(data.ProductCode));
                    break;
                default:
                    nav.PushAsync(new View.ProductDetail.ProductDetailPage(data.ProductCode));
                    break;
            }

            // PushAsync is not awaited, so the row is enabled again right after navigation starts.
            layout.IsEnabled = true;
        }

        /// <summary>
        /// A null or empty ResourceLink gives the embedded placeholder. Otherwise AppSettings.UrlS3
        /// and ResourceLink are joined exactly as they are, with no separator added, and the
        /// resulting string is used as the image URI.
        /// </summary>
        private void Imageoptions_BindingContextChanged(object sender, EventArgs e)
        {
            var image = sender as CachedImage;
            var data = image.BindingContext as ProductVM;
  
            image.Source = string.IsNullOrEmpty(data.ResourceLink) ? EmbeddedImage.getImageSource("picture.png") : AppSettings.UrlS3 + data.ResourceLink;
        }

        /// <summary>
        /// Works like ProductsViewer for combos, but the title is italic and the "show more" label
        /// holds the combo list, which ShowMore_Tapped converts to ProductVM entries before opening
        /// the products page.
        /// </summary>
        public void ProductCombosViewer(List<ProductCombosVM> list_CombosProducts, string title, StackLayout main_layout)
        {
            //En este layout esta la cabecera y el listado del productos
            var general_layout = new StackLayout();

            if (list_CombosProducts != null && list_CombosProducts.Count > 0)
            {
                var label_head = new Label();
                var label_action = new Label();
                var tapped_action = new TapGestureRecognizer();
                tapped_action.Tapped += ShowMore_Tapped;

                general_layout.BackgroundColor = Color.White;
                general_layout.Padding = 3;
                general_layout.Opacity = 0;

                label_head.FontAttributes = FontAttributes.Italic;
                label_head.TextColor = Color.FromHex("#000000");
                label_head.FontSize = (16);
                label_head.Text = title;
                label_head.Margin = new Thickness(10.0);
                label_head.VerticalOptions = LayoutOptions.Center;
                label_head.HorizontalOptions = LayoutOptions.Start;

                label_action.Text = AppResources.Extensions.Resources.GetString("showMore");
                label_action.TextColor = Color.FromHex("#773CAC");
                label_action.FontSize = (16);
                label_action.Margin = new Thickness(10.0);
                label_action.FontAttributes = FontAttributes.Bold;
                label_action.HorizontalOptions = LayoutOptions.StartAndExpand;
                label_action.VerticalOptions = LayoutOptions.Center;
               
                label_action.GestureRecognizers.Add(tapped_action);
                label_action.ClassId = title;
                // Holds the whole combo list, not only the five rows shown, so the products page
                // gets every combo.
                label_action.BindingContext = list_CombosProducts;

                general_layout.Children.Add(label_head);
                general_layout.Children.Add(CreateDivisorLine(0.5));
                PopulateProductsCombos(list_CombosProducts, general_layout);
                general_layout.Children.Add(CreateDivisorLine(0.5));
                general_layout.Children.Add(label_action);
                main_layout.Children.Add(general_layout);
                general_layout.FadeTo(1, 500);
            }
        }

        /// <summary>
        /// Same five-row limit as GetProducts. Returning on the sixth item has the same effect as
        /// break because nothing follows the loop. Combo rows have no discount label, and their
        /// names are bold with a 20-unit left indent.
        /// </summary>
        private void PopulateProductsCombos(List<ProductCombosVM> list_CombosProducts, StackLayout content)
        {
            if (list_CombosProducts != null && list_CombosProducts.Count > 0)
            {
                int count = 0;
                
                string description = string.Empty;

                foreach (ProductCombosVM item in list_CombosProducts)
                {
                    if (++count > 5)
                    {
                        return;
                    }
                    
                    var layout = new StackLayout() { Orientation = StackOrientation.Horizontal };
                    var layout_child = new StackLayout() { VerticalOptions = LayoutOptions.Center, Padding = 3 };
                    var label_Name = new Label() { Text = item.ComboName, HorizontalOptions = LayoutOptions.Start, TextColor = Color.FromHex("#121212"), FontAttributes = FontAttributes.Bold, FontSize = 16, Margin = new Thickness(20.0, 0.0, 0.0, 0.0) };
                    var label_Description = new Label() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#5C5C5C") };                  

                    if (!string.IsNullOrEmpty(item.ComboDescription))
                    {
                        description = StringExtension.HtmlToString(item.ComboDescription);
                        label_Description.Text = WebUtility.HtmlDecode(description.Substring(0, Math.Min(100, description.Length)) + (description.Length <= 0 ? string.Empty : " ..."));
                    }
                                        
                    // Ponemos el Precio
                    var label_Price = new Label() { Text = string.Format(AppResources.Extensions.Resources.GetString("price") + " : {0} {1}", Renberen.Entidades.AppSettings.Business.MainCurrencySymbol, item.ComboPrice), HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#773CAC"), FontSize = 16 };

                    // Unlike product rows, the Source is set directly from ComboResourceLink,
                    // using the same placeholder and UrlS3 joining rule as
                    // Imageoptions_BindingContextChanged.
                    var _Image = new CachedImage
                    {
                        HeightRequest = 100,
                        WidthRequest = 100,
                        DownsampleHeight = 100,
                        DownsampleWidth = 100,                        
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = 5,
                        Aspect = Aspect.AspectFit,
                        DownsampleToViewSize = true,
                        Source = string.IsNullOrEmpty(item.ComboResourceLink) ? EmbeddedImage.getImageSource("picture.png") : AppSettings.UrlS3 + item.ComboResourceLink,
                        LoadingPlaceholder = "picture.png"
                    };
                   
                    _Image.BindingContext = item;                    
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // Combo rows go to ProductCombo_tapped, which neither raises
                    // SelectedProductEvent nor disables the row.
                    tapGestureRecognizer.Tapped += ProductCombo_tapped;

                    //A cada layout el cual esta nuestra product le pongo un Binding context y asi me es mas facil
                    //el poder sacarlo
                    layout.BindingContext = item;
                    layout.GestureRecognizers.Add(tapGestureRecognizer);
                    layout_child.Children.Add(label_Name);
                    layout_child.Children.Add(label_Description);
                    layout_child.Children.Add(label_Price);
                    layout.Children.Add(_Image);
                    layout.Children.Add(layout_child);
                    content.Children.Add(layout);
                }
            }
        }

        /// <summary>
        /// Reads the ProductCombosVM from the tapped row and opens the combo tabbed page by
        /// ComboCode with animation.
        /// </summary>
        private void ProductCombo_tapped(object sender, EventArgs e)
        {
            var layout = sender as Xamarin.Forms.View;
            var data = layout.BindingContext as ProductCombosVM;

            nav.PushAsync(new View.ProductsComboTabbed.ProductsComboTabbedPage(data.ComboCode), true);

        }

        /// <summary>
        /// Always draws exactly five stars and fills the first intValue of them. Math.Round uses
        /// round-half-to-even, so 3.6 gives 4 filled and 1 empty, and 2.5 gives 2 filled. Values
        /// above 5 fill all five, and values below 0.5 fill none.
        /// </summary>
        public static Xamarin.Forms.View BindRating(double value, int hw = 15, bool readOnly = true)
        {
            var intValue = (int)Math.Round(value, 0);
            StackLayout stRating = new StackLayout();
            stRating.Padding = new Thickness(2);
            stRating.Orientation = StackOrientation.Horizontal;
            stRating.HorizontalOptions = LayoutOptions.CenterAndExpand;

            for (int i = 0; i < 5; i++)
            {
                Image iStat = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = hw,
                    HeightRequest = hw,
                    Margin = 1
                };

                if (i < intValue)
                {
                    iStat.Source = Extensions.EmbeddedImage.getImageSource("rate-star.png");
                }
                else
                {
                    iStat.Source = Extensions.EmbeddedImage.getImageSource("rate-star-empty.png");
                }
                stRating.Children.Add(iStat);
            }

            return stRating;
        }

        /// <summary>
        /// Does nothing for null. Otherwise it removes all existing children, sets the layout to
        /// fill and expand on white, and shows the faded empty-cart image with the localized
        /// "notResultsFound" text below it.
        /// </summary>
        public static void Empty(StackLayout content)
        {
            if (content != null)
            {
                content.Children.Clear();
                content.VerticalOptions = LayoutOptions.FillAndExpand;
                content.BackgroundColor = Color.White;

                Image imageEmptyPurcharse = new Image();
                Label labelEmpty = new Label();
                imageEmptyPurcharse.Source = EmbeddedImage.getImageSource("emptyCart.png");
                imageEmptyPurcharse.VerticalOptions = LayoutOptions.CenterAndExpand;
                imageEmptyPurcharse.HorizontalOptions = LayoutOptions.CenterAndExpand;
                imageEmptyPurcharse.Aspect = Aspect.AspectFit;
                imageEmptyPurcharse.Opacity = 0.5;

                labelEmpty.VerticalOptions = LayoutOptions.StartAndExpand;
                labelEmpty.HorizontalOptions = LayoutOptions.CenterAndExpand;
                labelEmpty.VerticalTextAlignment = TextAlignment.Center;
                labelEmpty.Margin = new Thickness(0, 10, 0, 0);
                labelEmpty.FontSize = 18;
                labelEmpty.FontAttributes = FontAttributes.Bold;
                labelEmpty.Text = AppResources.Extensions.Resources.GetString("notResultsFound");

                labelEmpty.TextColor = Color.Black;

                content.Children.Add(imageEmptyPurcharse);
                content.Children.Add(labelEmpty);
            }
        }

        /// <summary>
        /// Same layout as Empty, but it shows the localized "emptyCart" text and fades the label to
        /// half opacity to match the image.
        /// </summary>
        public static void EmptyCart(StackLayout content)
        {
            if (content != null)
            {
                content.Children.Clear();
                Image imageEmptyPurcharse = new Image();
                Label labelEmpty = new Label();
                content.VerticalOptions = LayoutOptions.FillAndExpand;
                content.BackgroundColor = Color.White;
                imageEmptyPurcharse.Source = EmbeddedImage.getImageSource("emptyCart.png");
                imageEmptyPurcharse.VerticalOptions = LayoutOptions.CenterAndExpand;
                imageEmptyPurcharse.HorizontalOptions = LayoutOptions.CenterAndExpand;
                imageEmptyPurcharse.Aspect = Aspect.AspectFit;
                imageEmptyPurcharse.Opacity = 0.5;
                labelEmpty.VerticalOptions = LayoutOptions.StartAndExpand;
                labelEmpty.HorizontalOptions = LayoutOptions.CenterAndExpand;
                labelEmpty.VerticalTextAlignment = TextAlignment.Center;
                labelEmpty.Margin = new Thickness(0, 10, 0, 0);
                labelEmpty.FontSize = 18;
                labelEmpty.FontAttributes = FontAttributes.Bold;
                labelEmpty.Text = AppResources.Extensions.Resources.GetString("emptyCart");
                labelEmpty.Opacity = 0.5;
                labelEmpty.TextColor = Color.Black;
                content.Children.Add(imageEmptyPurcharse);
                content.Children.Add(labelEmpty);
            }
        }
    }
}

/*
 * Splits a product list into pages of five and renders one page at a time as cards inside a
 * caller's layout, with page-number rows above and optionally below it. Bind must run first: it
 * rebuilds the containers, groups the list, creates the indicator rows and shows the clamped
 * current page. Indicator taps, arrows and sorting change the shared currentPage or listProducts
 * and then call showPage, which fades the card area out and back in. Each card reads its product
 * from an inherited BindingContext and either raises an event to the page or does the cart,
 * wish-list and share work itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECommerce.CustomControl;
using ECommerce.Extensions;
using ECommerce.Model;
using ECommerce.View.Sort;
using FFImageLoading.Forms;
using Renberen.Api;
using Renberen.Entidades;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

namespace ECommerce.View.Pagination
{
    /// <summary>
    /// Product counterpart of PaginationGiftCard: pages the products 5 per page as cards, with
    /// the same page buttons, wrap-around arrows and sort icon.
    /// </summary>
    public class PaginationProducts
    {
        /// <summary>
        /// The list last passed to Bind; Sorted_Event replaces it with a sorted copy, while
        /// Variant_Selected never touches it.
        /// </summary>
        List<ProductVM> listProducts = new List<ProductVM>();
        /// <summary>
        /// One inner list per page, rebuilt by groupingProducts; 1-based page n is paginacion[n -
        /// 1].
        /// </summary>
        List<List<ProductVM>> paginacion = new List<List<ProductVM>>();
        /// <summary>
        /// Page size used by groupingProducts: twelve products make pages of 5, 5 and 2.
        /// </summary>
        int itemCount = 5;
        int _currentPage = 1;
        StackLayout masterContent = new StackLayout();
        /// <summary>
        /// Holds the PageState of every indicator in both rows, so with 3 pages and a bottom row it
        /// has 6 entries; Bind clears it before building new rows.
        /// </summary>
        List<PageState> pageStates = new List<PageState>();
        /// <summary>
        /// content is the card that was tapped; the page hands it back to Variant_Selected once a
        /// variant is chosen.
        /// </summary>
        public delegate void VariantsTapped(List<ProductCustomFieldsVariantVM> variants, StackLayout content);
        public event VariantsTapped VariantsTappedEvent;
        public delegate void SharedTapped(ProductVM product);
        public event SharedTapped SharedTappedEvent;
        /// <summary>
        /// action is the tapped page's 0-based index as text, or "Next" or "Previous" for the
        /// arrows.
        /// </summary>
        public delegate void ChangePageTapped(object sender, string action);
        public event ChangePageTapped ChangePageEvent;
        public delegate void Sorted();
        public event Sorted SortedEvent;
        /// <summary>
        /// With a subscriber, a card's add-to-cart button and heart hand their work to the page:
        /// the button or heart, the layout holding it (showing a spinner until the page puts it
        /// back) and the item or product. Without one, the pager does the work itself.
        /// </summary>
        public delegate void AddToCartTapped(object sender, object parent, ItemCart item);
        public event AddToCartTapped AddToCartEvent;
        public delegate void WishListTapped(object sender, object content, ProductVM product);
        public event WishListTapped WishListTappedEvent;
        StackLayout sl_paginationUp;
        StackLayout contentIndicator;
        StackLayout sl_paginationItems;
        StackLayout sl_paginationDown;
        /// <summary>
        /// navigation pushes the product, combo and sort pages; sortedPage is one SortPage built in
        /// the constructor and reused on every sort tap.
        /// </summary>
        NavigationPage navigation;
        SortPage sortedPage;
        /// <summary>
        /// Only PaginationType.Type.LIST is rendered by showPage; any other value leaves the card
        /// area empty.
        /// </summary>
        PaginationType.Type ListType;

        /// <summary>
        /// Page numbers are 1-based and wrap around, as in PaginationGiftCard: past the last page
        /// gives 1 and 0 gives the last page.
        /// </summary>
        public int currentPage
        {
            get { return _currentPage; }
            set
            {
                // With 3 pages, 4 becomes 1, 0 or -1 becomes 3 and 2 stays 2. With no pages yet,
                // any positive value becomes 1 and zero or less becomes 0.
                if (value > paginacion.Count)
                {
                    _currentPage = 1;
                }
                else
                if (value <= 0)
                {
                    _currentPage = paginacion.Count;
                }
                else
                {
                    _currentPage = value;
                }
            }
        }

        public PaginationProducts(NavigationPage nav, int currentPage = 1)
        {
            // paginacion is still empty here, so any positive currentPage passed in resolves to 1
            // and a non-positive one to 0.
            this.currentPage = currentPage;
            sortedPage = new SortPage(nav);
            // The handler is attached once, so each order chosen on the shared SortPage reaches
            // this pager's Sorted_Event.
            sortedPage.sortedEvent += Sorted_Event;
            navigation = nav;
        }

        /// <summary>
        /// Shows the chosen variant on the card that raised VariantsTappedEvent: the card then
        /// stands for the variant's product, so its image, and what opening, adding to the cart,
        /// the wish list and sharing use, follow the variant's code.
        /// </summary>
        public void Variant_Selected(ProductCustomFieldsVariantVM arg, StackLayout content)
        {
            // The card's current context is the source, so after an earlier choice it is that
            // variant's product and choices can chain. Only the listed fields are copied, so other
            // members such as Comments keep their defaults, and listProducts still holds the
            // original product, so a page change or sort rebuilds the card without the variant.
            var product = content.BindingContext as ProductVM;
            // The card's views inherit this context; the image redraws from it in
            // image_BindingContextChanged.
            content.BindingContext = new ProductVM
            {
                ProductCode = arg.ProductCode,
                ResourceLink = arg.ResourceLink,
                ProductName = product.ProductName,
                ProductDescription = product.ProductDescription,
                ProductType = product.ProductType,
                Price = product.Price,
                DiscountValue = product.DiscountValue,
                WithDiscount = product.WithDiscount,
                CustomFields = product.CustomFields
            };
        }

        /// <summary>
        /// Returns masterContent once the first page has faded in. topContentNumberPage receives
        /// the row with the sort icon; bottomContentNumberPage may be null, and then only one
        /// indicator row is built.
        /// </summary>
        public async Task<StackLayout> Bind(List<ProductVM> listProducts, StackLayout masterContent, StackLayout topContentNumberPage, StackLayout bottomContentNumberPage = null, PaginationType.Type listType = PaginationType.Type.LIST)
        {
            this.listProducts = listProducts;
            ListType = listType;
            sl_paginationUp = new StackLayout();
            contentIndicator = new StackLayout();
            sl_paginationItems = new StackLayout();
            sl_paginationDown = new StackLayout();
            this.masterContent = masterContent;

            // Clearing every target and pageStates makes a repeated Bind replace the previous rows
            // and cards instead of adding to them.
            masterContent.Children.Clear();
            topContentNumberPage.Children.Clear();
            bottomContentNumberPage?.Children.Clear();
            pageStates.Clear();

            // The order of these children sets the layout: the up container, the cards,
            // contentIndicator, then the down container.
            masterContent.Children.Add(sl_paginationUp);
            masterContent.Children.Add(sl_paginationItems);
            masterContent.Children.Add(contentIndicator);
            masterContent.Children.Add(sl_paginationDown);
            // Grouping comes first: populatePagination builds one indicator per page.
            groupingProducts();
            topContentNumberPage.Children.Add(populatePagination(true));
            bottomContentNumberPage?.Children.Add(populatePagination());
            // Keeps the previous page when it still exists: being on page 3 and binding a list
            // with 2 pages gives Math.Min(3, 2) = 2, and an empty list gives 0, for which ShowList
            // adds no cards.
            currentPage = Math.Min(this.currentPage, paginacion.Count);
            await showPage(currentPage);

            return masterContent;
        }

        private async Task showPage(int currentPage)
        {
            // While a fade is running the call returns without rendering, so overlapping taps
            // cannot interleave two fades and two clears of the cards.
            if (!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                switch (ListType)
                {
                    case PaginationType.Type.LIST:
                        await ShowList(currentPage);
                        break;
                }
            }
        }

        private async Task ShowList(int currentPage)
        {
            // The fade-out finishes before the old cards are removed and the new ones fade in over
            // another 600 ms, so a page change takes about 1.2 seconds.
            await sl_paginationItems.FadeTo(0, 600, Easing.SpringIn);
            sl_paginationItems.Children.Clear();
            if (paginacion != null && paginacion.Count > 0)
            {
                // currentPage is 1-based, so page 2 renders paginacion[1], the sixth to tenth
                // products, each card wrapped in its own white StackLayout.
                foreach (var item in paginacion[currentPage - 1])
                {
                    var stackLayout = new StackLayout();
                    stackLayout.BackgroundColor = Color.White;
                    stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                    stackLayout.Children.Add(createContentItem(item));
                    sl_paginationItems.Children.Add(stackLayout);
                }
            }
            await sl_paginationItems.FadeTo(1, 600, Easing.SpringOut);
        }

        /// <summary>
        /// With 12 products, indexes 0–4 fall in group 0, 5–9 in group 1 and 10–11 in group 2,
        /// giving pages of 5, 5 and 2; GroupBy yields groups in the order they first appear, so the
        /// pages stay in list order.
        /// </summary>
        private void groupingProducts()
        {
            // Pages of itemCount by floor(index / itemCount); an empty list gives no pages.
            paginacion = listProducts.Select((x, index) => new { x, index }).GroupBy(x => (int)Math.Floor(x.index / (Double)itemCount)).Select(x => x.Select(y => y.x).ToList())
                           .ToList();
        }

        /// <summary>
        /// Builds one card: a Frame around contentPrincipal, which holds a horizontal row (image
        /// over rating, details, heart), a divider line and the button row.
        /// </summary>
        private Xamarin.Forms.View createContentItem(ProductVM product)
        {
            Frame frame = new Frame();
            StackLayout contentPrincipal = new StackLayout();
            StackLayout sl_content = new StackLayout();
            StackLayout principal = new StackLayout();

            frame.HasShadow = GeneralViews.HasShadow();
            frame.CornerRadius = 0;
            frame.Padding = 0;
            frame.Margin = 0;

            // Every view of the card reads the product from this inherited context, so
            // Variant_Selected can swap it for the whole card at once.
            contentPrincipal.BindingContext = product;

            sl_content.Orientation = StackOrientation.Horizontal;
            sl_content.HorizontalOptions = LayoutOptions.FillAndExpand;

            principal.HorizontalOptions = LayoutOptions.Start;
            principal.VerticalOptions = LayoutOptions.Center;
            principal.Children.Add(getImageProduct());
            // The rating is computed once from the product given here and is not bound, so a later
            // variant swap leaves the stars as they were.
            principal.Children.Add(GeneralViews.BindRating(getRating(product), 15, true));
            sl_content.Children.Add(principal);
            sl_content.Children.Add(addDetailProduct(product));
            sl_content.Children.Add(getWishListImage());
            contentPrincipal.Children.Add(sl_content);
            contentPrincipal.Children.Add(GeneralViews.CreateDivisorLine());
            contentPrincipal.Children.Add(other_Buttons(product, contentPrincipal));

            frame.Content = contentPrincipal;

            return frame;
        }

        private Xamarin.Forms.View getImageProduct()
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            CachedImage image = new CachedImage();
            // The same viewMore_Tapped handler serves the image and the name and description
            // labels, finding the product through the tapped view's inherited context.
            tap.Tapped += viewMore_Tapped;
            image.Aspect = Aspect.AspectFit;
            image.Margin = new Thickness(5);
            image.VerticalOptions = LayoutOptions.Start;
            image.HeightRequest = 90;
            image.WidthRequest = 90;
            image.DownsampleToViewSize = true;
            image.LoadingPlaceholder = "picture.png";
            // The source follows the card's product, set now and again after a variant is chosen.
            image.BindingContextChanged += image_BindingContextChanged;
            image.GestureRecognizers.Add(tap);

            return image;
        }

        /// <summary>
        /// Fires when the card tree is attached under contentPrincipal and the context flows down
        /// to the image, and again whenever Variant_Selected replaces that context; a context that
        /// is not a ProductVM is ignored.
        /// </summary>
        private void image_BindingContextChanged(object sender, EventArgs e)
        {
            var image = sender as CachedImage;
            var product = image.BindingContext as ProductVM;
            if (product != null)
            {
                // An empty ResourceLink shows the embedded noimage.png; otherwise the S3 base URL
                // plus the link becomes the source.
                image.Source = string.IsNullOrEmpty(product.ResourceLink) ? EmbeddedImage.getImageSource("noimage.png") : AppSettings.UrlS3 + product.ResourceLink;
            }
        }

        private Xamarin.Forms.View getWishListImage()
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += wishList_Tapped;
            CachedImage wishList = getImage("heart.png", string.Empty, tap);
            wishList.WidthRequest = 30;
            wishList.HeightRequest = 30;
            wishList.HorizontalOptions = LayoutOptions.End;
            wishList.VerticalOptions = LayoutOptions.Start;

            // The heart gets its own wrapper because wishList_Tapped clears image.Parent to show a
            // spinner, and that must not remove anything else from the card.
            return new StackLayout { HorizontalOptions = LayoutOptions.End, Children = { wishList } };
        }

        /// <summary>
        /// Average of the comment points, 0 without comments.
        /// </summary>
        private static double getRating(ProductVM product)
        {
            // The points are averaged and cast to double; comments with 4, 5 and 3 points give a
            // rating of 4.
            return product.Comments != null && product.Comments.Count > 0 ? (double)product.Comments.Average(x => x.Points) : 0;
        }

        private Xamarin.Forms.View addDetailProduct(ProductVM product)
        {
            StackLayout sl_principal = new StackLayout();
            Label lbl_name = new Label();
            Label lbl_Description = new Label();
            CustomLabel lbl_Price = new CustomLabel();
            Label lbl_Offer = new Label();
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // One recognizer is shared by the name and the description labels.
            tap.Tapped += viewMore_Tapped;

            sl_principal.VerticalOptions = LayoutOptions.FillAndExpand;
            sl_principal.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl_principal.Padding = new Thickness(5);

            lbl_name.Text = product.ProductName ?? "";
            lbl_name.TextColor = Color.FromHex("#333333");
            lbl_name.FontAttributes = FontAttributes.Bold;
            lbl_name.GestureRecognizers.Add(tap);
            sl_principal.Children.Add(lbl_name);

            if (!string.IsNullOrEmpty(product.ProductDescription))
            {
                // The first 100 characters of the text without HTML, with " ..." when more is
                // left.
                string description = product.ProductDescription.HtmlToString();
                // A 150-character text gives its first 100 characters plus " ...", while a text of
                // 100 characters or fewer is shown whole; HtmlDecode runs on the shortened text.
                lbl_Description.Text = System.Net.WebUtility.HtmlDecode(description.Substring(0, Math.Min(100, description.Length)) + (description.Length <= 100 ? string.Empty : " ..."));
                lbl_Description.TextColor = Color.FromHex("#5C5C5C");
                lbl_Description.GestureRecognizers.Add(tap);
                sl_principal.Children.Add(lbl_Description);
            }

            // For a price of 20 the text is the localized price label, " : ", the business
            // currency symbol, a space and 20.
            lbl_Price.Text = string.Format("{0} : {1} {2}", AppResources.Extensions.Resources.GetString("price"), AppSettings.Business.MainCurrencySymbol, product.Price);
            lbl_Price.TextColor = Color.FromHex("#333333");
            lbl_Price.FontAttributes = FontAttributes.Bold;
            lbl_Price.FontSize = 16;
            sl_principal.Children.Add(lbl_Price);
            // A discounted product keeps its price struck through and shows the offer price.
            if (product.WithDiscount)
            {
                lbl_Price.Underline = true;
                lbl_Offer.Text = string.Format("{0} : {1} {2}", AppResources.Extensions.Resources.GetString("offer"), AppSettings.Business.MainCurrencySymbol, product.DiscountValue);
                lbl_Offer.TextColor = Color.FromHex("#111111");
                lbl_Offer.FontAttributes = FontAttributes.Bold;
                lbl_Offer.FontSize = 16;
                sl_principal.Children.Add(lbl_Offer);
            }

            return sl_principal;
        }

        private StackLayout other_Buttons(ProductVM product, StackLayout card)
        {
            StackLayout sl_btns = new StackLayout();
            Button btn_addtoCart = new Button();
            Button btn_share = new Button();
            sl_btns.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl_btns.VerticalOptions = LayoutOptions.Start;
            sl_btns.Orientation = StackOrientation.Horizontal;
            sl_btns.BackgroundColor = Color.FromHex("#fdfdfd");
            btn_addtoCart.Text = AppResources.Extensions.Resources.GetString("addToCart");
            btn_addtoCart.Image = "shoppingcartgray.png";
            btn_addtoCart.TextColor = Color.FromHex("#525252");
            btn_addtoCart.BackgroundColor = Color.Transparent;
            btn_addtoCart.Clicked += addtoCart_Tapped;
            btn_share.Text = AppResources.Extensions.Resources.GetString("share");
            btn_share.TextColor = Color.FromHex("#525252");
            btn_share.BackgroundColor = Color.Transparent;
            btn_share.Clicked += share_Tapped;
            // The add-to-cart button sits in its own StackLayout so addtoCart_Tapped can clear
            // that parent and show a spinner without removing the share button.
            sl_btns.Children.Add(new StackLayout { Children = { btn_addtoCart } });
            sl_btns.Children.Add(btn_share);

            // Only a page that shows the variants (subscribes VariantsTappedEvent) gets the button.
            if (product.CustomFields != null && product.CustomFields.Count > 0 && VariantsTappedEvent != null)
            {
                // The subscriber check runs when the card is built, so a page that subscribes
                // after Bind gets no variants button on the cards already shown.
                Button btn_variants = new Button();
                btn_variants.Text = AppResources.Extensions.Resources.GetString("variants");
                btn_variants.TextColor = Color.FromHex("#525252");
                btn_variants.BackgroundColor = Color.Transparent;
                // The card travels with the event so the chosen variant can be shown on it.
                btn_variants.Clicked += (sender, e) => VariantsTappedEvent?.Invoke((card.BindingContext as ProductVM).CustomFields, card);
                sl_btns.Children.Add(btn_variants);
            }

            return sl_btns;
        }

        private void viewMore_Tapped(object sender, EventArgs e)
        {
            var view = sender as Xamarin.Forms.View;
            var product = view.BindingContext as ProductVM;
            // PushAsync is not awaited, so the view is disabled only while the push is being
            // started.
            view.IsEnabled = false;
            // Only "COMBO" opens the combo page; any other type opens the product page.
            switch (product.ProductType)
            {
                case "COMBO":
                    navigation.PushAsync(new ProductsComboTabbed.ProductsComboTabbedPage(product.ProductCode));
                    break;
                default:
                    navigation.PushAsync(new ProductDetail.ProductDetailPage(product.ProductCode));
                    break;
            }
            view.IsEnabled = true;
        }

        private async void addtoCart_Tapped(object sender, EventArgs e)
        {
            // The button's context is inherited from the card, so after a variant choice this is
            // the variant's product.
            var btn_addToCart = sender as Button;
            var product = btn_addToCart.BindingContext as ProductVM;
            if (AddToCartEvent != null)
            {
                // The parent is the wrapper from other_Buttons; after clearing it, only the
                // indicator remains until the subscriber puts the button back.
                var parent = btn_addToCart.Parent as StackLayout;
                parent.Children.Clear();
                GeneralViews.CreateIndicator(parent);
                AddToCartEvent(btn_addToCart, parent, new ItemCart { Product = product, Quantity = 1 });
                return;
            }
            btn_addToCart.IsEnabled = false;
            GeneralViews.Animation(btn_addToCart);
            Renberen.Function.showLoading(true, "addingToCart");
            // Every add from a card sends quantity 1, and the result is a pair of success flag and
            // message.
            var inserted = await Cart.inserCart(new ItemCart { Product = product, Quantity = 1 });
            // Item2 is already the localized message.
            if (inserted.Item1)
            {
                Renberen.Function.showSuccess(inserted.Item2, false);
                await GeneralViews.SetBadgeQuantityItemCart();
            }
            else
            {
                Renberen.Function.showError(inserted.Item2, false);
            }
            btn_addToCart.IsEnabled = true;
        }

        private async void wishList_Tapped(object sender, EventArgs e)
        {
            // The heart's inherited context names the product, so after a variant choice the
            // variant's ProductCode is the one added.
            var image = sender as CachedImage;
            var product = image.BindingContext as ProductVM;
            if (WishListTappedEvent != null)
            {
                // content is the heart's own wrapper from getWishListImage, replaced here by a
                // spinner until the page restores it.
                var content = image.Parent as StackLayout;
                content.Children.Clear();
                GeneralViews.CreateIndicator(content);
                WishListTappedEvent(image, content, product);
                return;
            }
            GeneralViews.Animation(image);
            Renberen.Function.showLoading(true, "addingToWishList");
            var wish = await Renberen.Api.WishList.InsertWish(product.ProductCode);
            if (wish.Item1)
            {
                Renberen.Function.showSuccess(wish.Item2, false);
            }
            else
            {
                Renberen.Function.showError(wish.Item2, false);
            }
        }

        private async void share_Tapped(object sender, EventArgs e)
        {
            var share = sender as Button;
            GeneralViews.Animation(share);
            ProductVM product = share.BindingContext as ProductVM;
            // The page is only told about the share; the pager still opens the share sheet itself.
            SharedTappedEvent?.Invoke(product);
            // Disabled while the share sheet is awaited, so repeated taps do not open it again.
            share.IsEnabled = false;
            var options = new ShareOptions
            {
                ChooserTitle = product.ProductName ?? ""
            };
            // The link is AppSettings.ShareProductUrl, an equals sign and the product code, so
            // code ABC gives ShareProductUrl=ABC; the text is the description with its HTML
            // removed.
            var message = new ShareMessage
            {
                Url = $"{AppSettings.ShareProductUrl}={product.ProductCode}",
                Title = product.ProductName ?? "",
                Text = product.ProductDescription.HtmlToString() ?? ""
            };
            await CrossShare.Current.Share(message, options);
            share.IsEnabled = true;
        }

        private async void changePageTapped(object sender, EventArgs e)
        {
            // Taps during a fade are ignored entirely, so neither the highlight nor currentPage
            // moves.
            if (!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                // The gesture sits on the indicator's StackLayout, whose context is its PageState.
                StackLayout sl_btn = sender as StackLayout;
                PageState pageState = sl_btn.BindingContext as PageState;
                // Every state in both rows gets the new Currentpage, so the two rows agree on the
                // current page; the indicators' colours are bound to these states.
                foreach (var item in pageStates)
                {
                    item.Currentpage = pageState.NumberPage;
                }
                // PageState.NumberPage is 0-based, while currentPage is 1-based.
                currentPage = pageState.NumberPage + 1;
                await showPage(currentPage);
                // Tapping the label 3 gives NumberPage 2, shows page 3 and raises the event with
                // "2".
                ChangePageEvent?.Invoke(sender, pageState.NumberPage.ToString());
            }
        }

        private async void Next_Tapped(object sender, EventArgs e)
        {
            if (!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                GeneralViews.Animation(sender as CachedImage);
                // currentPage moves before the states are updated, so they get the wrapped value:
                // with 3 pages, next on page 3 gives page 1 and Currentpage 0.
                currentPage += 1;
                foreach (var item in pageStates)
                {
                    item.Currentpage = currentPage - 1;
                }
                await showPage(currentPage);
                ChangePageEvent?.Invoke(sender, "Next");
            }
        }

        private async void Previous_Tapped(object sender, EventArgs e)
        {
            if (!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                GeneralViews.Animation(sender as CachedImage);
                // With 3 pages, previous on page 1 goes to 0, which the setter wraps to 3, so the
                // states get Currentpage 2.
                currentPage -= 1;
                foreach (var item in pageStates)
                {
                    item.Currentpage = currentPage - 1;
                }
                await showPage(currentPage);
                ChangePageEvent?.Invoke(sender, "Previous");
            }
        }

        private void sortTapped(object sender, EventArgs e)
        {
            // SortedEvent is raised as the sort page opens, before any order is chosen; the new
            // order arrives later through Sorted_Event.
            SortedEvent?.Invoke();
            var btn_sort = sender as CachedImage;
            btn_sort.IsEnabled = false;
            // The same SortPage is pushed each time and reports back through Sorted_Event.
            navigation.PushAsync(sortedPage);
            btn_sort.IsEnabled = true;
        }

        private async void Sorted_Event(SortFields sortFields)
        {
            // key returns object, so OrderBy compares the boxed values with the default comparer.
            Func<ProductVM, object> key = null;
            // A sort type not listed here leaves key null and the list as it was.
            switch (sortFields.type)
            {
                case SortFields.SortType.PRICE:
                    // The price paid: the offer price when discounted.
                    key = x => x.WithDiscount ? x.DiscountValue : x.Price;
                    break;
                case SortFields.SortType.PRODUCTNAME:
                    key = x => x.ProductName;
                    break;
                case SortFields.SortType.POINTS:
                    key = x => getRating(x);
                    break;
                case SortFields.SortType.MOSTVIEWED:
                    key = x => x.ViewsCount;
                    break;
            }
            if (key != null)
            {
                // For ascending PRICE, a product priced 30 with an offer of 20 sorts before one
                // priced 25 without discount; OrderBy is stable, so equal keys keep their previous
                // order.
                listProducts = sortFields.IsAsc ? listProducts.OrderBy(key).ToList() : listProducts.OrderByDescending(key).ToList();
                // Sorting keeps the count, so the page count and the current page stay valid.
                groupingProducts();
                // The same page number is shown again, now holding whichever products sorted into
                // it; showPage does nothing if a fade is still running.
                await showPage(currentPage);
            }
        }

        /// <summary>
        /// Builds one row: a previous arrow, a horizontally scrolling strip of numbered indicators,
        /// a next arrow and, for the top row only, the sort icon. Each row creates its own
        /// PageState per page and adds every one to pageStates.
        /// </summary>
        private StackLayout populatePagination(bool isTop = false)
        {
            StackLayout sl_principal = new StackLayout();
            var scroll = new ScrollView();
            StackLayout sl_listPages = new StackLayout();
            sl_listPages.HorizontalOptions = LayoutOptions.CenterAndExpand;
            sl_listPages.Orientation = StackOrientation.Horizontal;
            sl_listPages.Margin = new Thickness(5);
            sl_principal.Orientation = StackOrientation.Horizontal;
            sl_principal.HorizontalOptions = LayoutOptions.FillAndExpand;
            scroll.HorizontalOptions = LayoutOptions.CenterAndExpand;
            for (int i = 0; i < paginacion.Count; i++)
            {
                var sl_backListPages = new StackLayout();
                var label = new Label();
                var pageState = new PageState();
                TapGestureRecognizer pageTap = new TapGestureRecognizer();
                pageTap.Tapped += changePageTapped;
                // Indicators are 0-based, so the label shows i + 1.
                pageState.NumberPage = i;
                // Each state starts with the 0-based index of the current page, so on page 1 every
                // state gets 0.
                pageState.Currentpage = currentPage - 1;
                sl_backListPages.Padding = new Thickness(10, 5, 10, 5);
                sl_backListPages.BindingContext = pageState;
                // The indicator's background and its label's text colour are one-way bindings to
                // the PageState's BackgroundColor and TextColor.
                sl_backListPages.SetBinding(StackLayout.BackgroundColorProperty, "BackgroundColor", BindingMode.OneWay);
                sl_backListPages.GestureRecognizers.Add(pageTap);
                label.Text = (i + 1).ToString();
                label.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.OneWay);
                sl_backListPages.Children.Add(label);
                sl_listPages.Children.Add(sl_backListPages);
                pageStates.Add(pageState);
            }
            scroll.Orientation = ScrollOrientation.Horizontal;
            scroll.Content = sl_listPages;

            TapGestureRecognizer _previousIndicator = new TapGestureRecognizer();
            _previousIndicator.Tapped += Previous_Tapped;
            // The arrows come from getImage at 15 by 15 with 0.8 opacity; only their margins are
            // changed here.
            CachedImage img_firstItem = getImage("previous.png", string.Empty, _previousIndicator);
            img_firstItem.Margin = new Thickness(5, 0, 0, 0);
            TapGestureRecognizer _nextIndicator = new TapGestureRecognizer();
            _nextIndicator.Tapped += Next_Tapped;
            CachedImage img_secondItem = getImage("next.png", string.Empty, _nextIndicator);
            img_secondItem.Margin = new Thickness(0, 0, 5, 0);

            sl_principal.Children.Add(img_firstItem);
            sl_principal.Children.Add(scroll);
            sl_principal.Children.Add(img_secondItem);
            // Only the top row gets the sort icon, after the next arrow.
            if (isTop)
            {
                TapGestureRecognizer sortTap = new TapGestureRecognizer();
                sortTap.Tapped += sortTapped;
                CachedImage image = getImage("sort.png", string.Empty, sortTap);
                // The sort icon is enlarged from getImage's 15 to 25 units.
                image.WidthRequest = 25;
                image.HeightRequest = 25;
                image.Margin = new Thickness(0, 0, 10, 0);
                sl_principal.Children.Add(image);
            }
            return sl_principal;
        }

        /// <summary>
        /// Builds a small tappable embedded image: 15 by 15, centred, 0.8 opacity, margin 5, with
        /// the given recognizer attached; callers resize it as needed.
        /// </summary>
        private CachedImage getImage(string nameImage, string backColor, TapGestureRecognizer tap)
        {
            CachedImage image = new CachedImage();

            image.WidthRequest = 15;
            image.HeightRequest = 15;
            image.Aspect = Aspect.Fill;
            image.Source = EmbeddedImage.getImageSource(nameImage);
            image.HorizontalOptions = LayoutOptions.Center;
            image.VerticalOptions = LayoutOptions.Center;
            // An empty backColor gives a transparent background; every call in this class passes
            // string.Empty.
            image.BackgroundColor = string.IsNullOrEmpty(backColor) ? Color.Transparent : Color.FromHex(backColor);
            image.Opacity = 0.8;
            image.GestureRecognizers.Add(tap);
            image.DownsampleToViewSize = true;
            image.Margin = new Thickness(5);

            return image;
        }
    }
}

/*
 * Builds a paged list of gift card rows inside a Xamarin.Forms layout and handles the taps on
 * those rows and on the page controls. Bind stores the cards and splits them into pages of
 * itemCount through groupingGiftCard. It then builds the numbered page strips with
 * populatePagination and draws the current page with showPage, which fades the item stack out,
 * rebuilds it and fades it back in. Page-number taps, the next/previous arrows and a finished sort
 * all move currentPage, which wraps around, and then call showPage again. Each row's buttons and
 * taps read their data back from the BindingContext that was set when the row was built. Bind has
 * to run before any handler fires, because the stacks the handlers touch are only created there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ECommerce.CustomControl;
using ECommerce.Extensions;
using ECommerce.Model;
using ECommerce.View.Pagination;
using ECommerce.View.Sort;
using FFImageLoading.Forms;
using Renberen.Api;
using Renberen.Entidades;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Pagination
{
    /// <summary>
    /// One instance keeps one bound list, its page groups and the views built for them as instance
    /// state. Calling Bind again clears and rebuilds all of them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class PaginationGiftCard
    {
        /// <summary>
        /// The full card list in its current order. Sorted_Event replaces it with a reordered copy.
        /// </summary>
        List<GiftCardVM> listGifCard = new List<GiftCardVM>();
        /// <summary>
        /// Pages of at most itemCount cards, in list order. For example, 12 cards give pages of 5,
        /// 5 and 2.
        /// </summary>
        List<List<GiftCardVM>> paginacion = new List<List<GiftCardVM>>();
        int itemCount = 5;
        /// <summary>
        /// One-based page number. The PageState values use zero-based numbers instead.
        /// </summary>
        int _currentPage = 1;
        StackLayout masterContent = new StackLayout();
        /// <summary>
        /// Holds one PageState per numbered button across every strip built, so with both strips
        /// there are two per page. The page handlers loop over all of them to keep both strips in
        /// step.
        /// </summary>
        List<PageState> pageStates = new List<PageState>();
        public delegate void ViewMoreTapped(object sender);
        public event ViewMoreTapped ViewMoreEvent;
        public delegate void SharedTapped(GiftCardVM product);
        public event SharedTapped SharedTappedEvent;
        public delegate void ChangePageTapped(object sender, string action);
        public event ChangePageTapped ChangePageEvent;
        StackLayout sl_paginationUp;
        StackLayout contentIndicator;
        StackLayout sl_paginationItems;
        StackLayout sl_paginationDown;
        NavigationPage navigation;
        public delegate void Sorted();

        /// <summary>
        /// Created once in the constructor and pushed again on every sort tap. Its sortedEvent
        /// drives Sorted_Event.
        /// </summary>
        SortPage sortedPage;
        public event Sorted SortedEvent;
        /// <summary>
        /// Chooses the renderer that showPage uses.
        /// </summary>
        PaginationType.Type ListType;

        /// <summary>
        /// Raised by OnPropertyChanged every time currentPage is set, even when the value does not
        /// change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One-based page with wrap-around: a value above the page count becomes 1, and zero or
        /// below becomes the last page. With 3 pages, 4 gives 1 and 0 gives 3. With no pages, any
        /// positive value gives 1 and anything else gives 0.
        /// </summary>
        public int currentPage
        {
            get { return _currentPage; }
            set
            {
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
                OnPropertyChanged("currentPage");
            }
        }

        /// <summary>
        /// Raises SharedTappedEvent first, then opens the platform share sheet with the card's
        /// detail URL, built from the site URL and the card id.
        /// </summary>
        private async void share_Tapped(object sender, EventArgs e)
        {
            GeneralViews.Animation(sender as Button);
            var share = sender as Button;
            GiftCardVM _giftCard = share.BindingContext as GiftCardVM;
            SharedTappedEvent?.Invoke(_giftCard);
            // The button stays disabled while the share call is awaited, so repeated taps don't
            // stack share dialogs. It is enabled again once the call returns.
            share.IsEnabled = false;
            Plugin.Share.Abstractions.ShareOptions options;
            options = new ShareOptions
            {
                ChooserTitle = _giftCard.GiftCardName ?? ""
            };

            ShareMessage msg = new ShareMessage
            {
                Url = $"{AppSettings.Business.SiteURL}/GiftCard/Detail/{_giftCard.GiftCardId}",
                Title = _giftCard.GiftCardName ?? ""
            };
            await CrossShare.Current.Share(msg, options);
            share.IsEnabled = true;
        }

        /// <summary>
        /// Shared by the See more button, the name label and the card image, each of which carries
        /// the card id string as its BindingContext. An empty or missing id opens nothing.
        /// PushAsync is not awaited, so the view is enabled again straight away.
        /// </summary>
        private void viewMore_Tapped(object sender, EventArgs e)
        {
            ViewMoreEvent?.Invoke(sender);
            (sender as Xamarin.Forms.View).IsEnabled = false;
            var view = sender as Xamarin.Forms.View;
            string _idGiftCard = view.BindingContext as string;
            if (!string.IsNullOrEmpty(_idGiftCard))
            {
                navigation.PushAsync(new GiftCardDescription.GiftCardDescriptionPage(_idGiftCard));
            }
            view.IsEnabled = true;
        }

        /// <summary>
        /// The button's context is the row's ItemGiftCard, so the amount sent is whichever chip was
        /// last selected in that row. The boolean result of insertGiftCard picks the success path,
        /// which also refreshes the cart badge, or the error message.
        /// </summary>
        private async void addtoCart_Tapped(object sender, EventArgs e)
        {
            var btn_addToCart = sender as Button;
            ItemGiftCard _context = btn_addToCart.BindingContext as ItemGiftCard;
            btn_addToCart.IsEnabled = false;
            GeneralViews.Animation(btn_addToCart);
            Renberen.Function.showLoading(true, "addingToCart");
            if (await Renberen.Api.GiftCard.insertGiftCard(_context.GiftCard.GiftCardId, _context.Amount))
            {
                Renberen.Function.showSuccess("addedToCart");
                await GeneralViews.SetBadgeQuantityItemCart();
            }
            else
            {
                 Renberen.Function.showError("errorProcess");
            }
            btn_addToCart.IsEnabled = true;
        }

        public PaginationGiftCard(NavigationPage nav, int currentPage = 1)
        {
            // paginacion is still empty at this point, so the page is kept as asked (the setter
            // would wrap it); Bind bounds it once it has grouped the cards.
            this._currentPage = currentPage;
            // Subscribing here means a sort finished on the shared sort page reorders this
            // instance's list.
            sortedPage = new SortPage(nav);
            sortedPage.sortedEvent += Sorted_Event;
            navigation = nav;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// NumberPage is zero-based while currentPage is one-based, so tapping the label "3" gives
        /// NumberPage 2 and currentPage 3. Every PageState in both strips gets the new Currentpage.
        /// Taps are ignored while a fade is running, so page state never runs ahead of what is
        /// shown.
        /// </summary>
        private async void changePageTapped(object sender, EventArgs e)
        {
            if(!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                StackLayout sl_btn = sender as StackLayout;
                PageState pageState = sl_btn.BindingContext as PageState;
                pageState.Currentpage = pageState.NumberPage;
                foreach (var item in pageStates)
                {
                    item.Currentpage = pageState.NumberPage;
                }
                currentPage = pageState.NumberPage + 1;
                await showPage(currentPage);
                ChangePageEvent?.Invoke(sender, pageState.NumberPage.ToString());
            }
        }

        /// <summary>
        /// Passing the last page wraps to page 1 through the setter. With 3 pages on page 3:
        /// currentPage becomes 1 and every PageState gets Currentpage 0.
        /// </summary>
        private async void Next_Tapped(object sender, EventArgs e)
        {
            if(!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                GeneralViews.Animation(sender as CachedImage);
                currentPage += 1;
                foreach (var item in pageStates)
                {
                    // PageState numbers pages from zero, hence the minus one.
                    item.Currentpage = currentPage - 1;
                }
                await showPage(currentPage);
                ChangePageEvent?.Invoke(sender, "Next");
            }
        }

        /// <summary>
        /// Going back from page 1 sets 0, which the setter wraps to the last page.
        /// </summary>
        private async void Previous_Tapped(object sender, EventArgs e)
        {
            if(!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                GeneralViews.Animation(sender as CachedImage);
                currentPage -= 1;
                foreach (var item in pageStates)
                {
                    item.Currentpage = currentPage - 1;
                }
                await showPage(currentPage);
                ChangePageEvent?.Invoke(sender, "Previous");
            }
        }

        /// <summary>
        /// Raises SortedEvent, then pushes the same sortedPage instance each time. PushAsync is not
        /// awaited.
        /// </summary>
        private void sortTapped(object sender, EventArgs e)
        {
            SortedEvent?.Invoke();
            (sender as CachedImage).IsEnabled = false;
            var btn_sort = sender as CachedImage;
            navigation.PushAsync(sortedPage);
            btn_sort.IsEnabled = true;
        }

        /// <summary>
        /// Reorders by the first amount or by name, in the direction given, then regroups and
        /// redraws. The page number stays the same, so the same position now shows different cards.
        /// The page strips are not rebuilt because the page count does not change. Any other sort
        /// type keeps the order but still regroups and redraws.
        /// </summary>
        private async void Sorted_Event(SortFields sortFields)
        {
            if (listGifCard != null)
            {
                switch (sortFields.type)
                {
                    case SortFields.SortType.PRICE:
                        if (sortFields.IsAsc)
                        {
                            listGifCard = listGifCard.OrderBy(x => x.GiftCardMountOne).ToList();
                        }
                        else
                        {
                            listGifCard = listGifCard.OrderByDescending(x => x.GiftCardMountOne).ToList();
                        }
                        break;
                    case SortFields.SortType.PRODUCTNAME:
                        if (sortFields.IsAsc)
                        {
                            listGifCard = listGifCard.OrderBy(x => x.GiftCardName).ToList();
                        }
                        else
                        {
                            listGifCard = listGifCard.OrderByDescending(x => x.GiftCardName).ToList();
                        }
                        break;
                }
                groupingGiftCard();
                await showPage(currentPage);
            }
        }

        /// <summary>
        /// Replaces the list, recreates the four inner stacks and clears every container and
        /// pageStates, so binding again does not duplicate views or page states. The cards are
        /// grouped before the page is bounded and before the strips are built, because both of
        /// those read paginacion. The passed masterContent is returned.
        /// </summary>
        public async Task<StackLayout> Bind(List<GiftCardVM> listGiftCard, StackLayout masterContent, StackLayout topContentNumberPage, StackLayout bottomContentNumberPage = null, PaginationType.Type listTyle = PaginationType.Type.LIST)
        {
            listGifCard = listGiftCard;
            ListType = listTyle;
            sl_paginationUp = new StackLayout();
            contentIndicator = new StackLayout();
            sl_paginationItems = new StackLayout();
            sl_paginationDown = new StackLayout();
            this.masterContent = masterContent;

            masterContent.Children.Clear();
            topContentNumberPage.Children.Clear();
            bottomContentNumberPage?.Children.Clear();
            pageStates.Clear();

            // Fixes the vertical order inside masterContent: top area, the items, the indicator,
            // then the bottom area.
            masterContent.Children.Add(sl_paginationUp);
            masterContent.Children.Add(sl_paginationItems);
            masterContent.Children.Add(contentIndicator);
            masterContent.Children.Add(sl_paginationDown);
            groupingGiftCard();
            // This bounds the page by the number of cards, not pages. The setter then wraps any
            // value above the page count back to 1, or 0 to the last page. The indicators below
            // then mark that page.
            currentPage = Math.Min(this.currentPage, listGiftCard.Count);
            // Only the top strip gets the sort icon. Both strips add their PageStates to the
            // shared pageStates list.
            topContentNumberPage.Children.Add(populatePagination(true));
            bottomContentNumberPage?.Children.Add(populatePagination());
            await showPage(currentPage);
            
            return masterContent;
        }

        /// <summary>
        /// The parameter hides the currentPage property. A call that arrives during a fade is
        /// dropped, not queued.
        /// </summary>
        private async Task showPage(int currentPage)
        {
            if (!sl_paginationItems.AnimationIsRunning("FadeTo"))
            {
                switch (ListType)
                {
                    case PaginationType.Type.LIST:
                        await ShowList(currentPage);
                        break;
                    case PaginationType.Type.MOSAIC:
                        ShowMosaic(currentPage);
                        break;
                }
            }
        }

        /// <summary>
        /// Fades out for 600 ms, swaps the rows, then fades back in. Pages are one-based, so page 2
        /// reads paginacion[1]. With no pages, the stack is cleared and fades back in empty.
        /// </summary>
        private async Task ShowList(int currentPage)
        {
            await sl_paginationItems.FadeTo(0, 600, Easing.SpringIn);
            sl_paginationItems.Children.Clear();
            if (paginacion != null && paginacion.Count > 0)
            {
                // The caller must pass a page within the page count; the currentPage setter keeps
                // it there.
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

        private void ShowMosaic(int currentPage)
        {

        }
        /// <summary>
        /// Builds one framed row: the image and details side by side, then a divider, then the
        /// buttons. A single ItemGiftCard is shared by the amount chips and the add-to-cart button,
        /// so the chip selection decides what gets added.
        /// </summary>
        private Xamarin.Forms.View createContentItem(GiftCardVM giftCard)
        {
            StackLayout principal = new StackLayout();
            Frame frame = new Frame();
            ItemGiftCard _itemGiftCard = new ItemGiftCard();
            StackLayout contentPrincipal = new StackLayout();
            StackLayout sl_content = new StackLayout();
            StackLayout buttonsLayout = new StackLayout();

            frame.HasShadow = GeneralViews.HasShadow();
            frame.CornerRadius = 0;
            frame.Padding = 0;
            frame.Margin = 0;

            _itemGiftCard.GiftCard = giftCard;
            sl_content.Orientation = StackOrientation.Horizontal;
            sl_content.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl_content.BindingContext = giftCard;

            principal.HorizontalOptions = LayoutOptions.Start;
            principal.VerticalOptions = LayoutOptions.Center;
            principal.Children.Add(getImageGiftCard(giftCard));
            buttonsLayout = other_Buttons(_itemGiftCard);
            sl_content.Children.Add(principal);
            sl_content.Children.Add(addDetailGiftCard(giftCard, _itemGiftCard));
            contentPrincipal.Children.Add(sl_content);
            contentPrincipal.Children.Add(GeneralViews.CreateDivisorLine());
            contentPrincipal.Children.Add(buttonsLayout);

            frame.Content = contentPrincipal;

            return frame;
        }

        /// <summary>
        /// Each button gets the context its handler casts to: add to cart gets the ItemGiftCard,
        /// see more gets the id string.
        /// </summary>
        private StackLayout other_Buttons(ItemGiftCard context)
        {
            StackLayout sl_btns = new StackLayout();
            Button btn_addtoCart = new Button();
            Button btn_seeMore = new Button();
            Button btn_share = new Button();
            sl_btns.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl_btns.VerticalOptions = LayoutOptions.Start;
            sl_btns.Orientation = StackOrientation.Horizontal;
            sl_btns.BackgroundColor = Color.FromHex("#fdfdfd");
            btn_addtoCart.Text = AppResources.Extensions.Resources.GetString("addToCart");
            btn_addtoCart.Image = "shoppingcartgray.png";
            btn_addtoCart.TextColor = Color.FromHex("#525252");
            btn_addtoCart.Clicked += addtoCart_Tapped;
            btn_addtoCart.BackgroundColor = Color.Transparent;
            btn_addtoCart.BindingContext = context;
            btn_seeMore.Text = AppResources.Extensions.Resources.GetString("seeMore");
            btn_seeMore.Image = "more.png";
            btn_seeMore.TextColor = Color.FromHex("#525252");
            btn_seeMore.Clicked += viewMore_Tapped;
            btn_seeMore.BindingContext = context.GiftCard.GiftCardId;
            btn_seeMore.BackgroundColor = Color.Transparent;
            btn_share.Text = AppResources.Extensions.Resources.GetString("share");
            btn_share.TextColor = Color.FromHex("#525252");
            btn_share.BackgroundColor = Color.Transparent;
            btn_share.Clicked += share_Tapped;
            // share_Tapped reads the card from the button.
            btn_share.BindingContext = context.GiftCard;
            sl_btns.Children.Add(btn_addtoCart);
            sl_btns.Children.Add(btn_seeMore);
            sl_btns.Children.Add(btn_share);

            return sl_btns;
        }

        /// <summary>
        /// Collects up to five positive amounts in field order, and the first one becomes the
        /// default Amount, or 0 when there are none. Fields of 0, 25, 50, 0 and 100 give chips 25,
        /// 50 and 100, with Amount 25.
        /// </summary>
        private Xamarin.Forms.View addDetailGiftCard(GiftCardVM giftCard, ItemGiftCard context)
        {
            StackLayout sl_principal = new StackLayout();
            Label lbl_name = new Label();
            List<decimal> mounts = new List<decimal>();
            StackLayout sl_Content = new StackLayout();
            ScrollView scroll = new ScrollView();
            sl_Content.Padding = new Thickness(10);
            sl_Content.Orientation = StackOrientation.Horizontal;
            sl_Content.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl_Content.VerticalOptions = LayoutOptions.Center;
            // setMounts_tapped reaches this ItemGiftCard through each chip's Parent.
            sl_Content.BindingContext = context;
            
            TapGestureRecognizer viewMoreTap = new TapGestureRecognizer();
            viewMoreTap.Tapped += viewMore_Tapped;

            sl_principal.VerticalOptions = LayoutOptions.FillAndExpand;

            if (giftCard.GiftCardMountOne > 0)
            {
                mounts.Add(giftCard.GiftCardMountOne);
            }
            if (giftCard.GiftCardMountTwo > 0)
            {
                mounts.Add(giftCard.GiftCardMountTwo);
            }
            if (giftCard.GiftCardMountThree > 0)
            {
                mounts.Add(giftCard.GiftCardMountThree);
            }
            if (giftCard.GiftCardMountFour > 0)
            {
                mounts.Add(giftCard.GiftCardMountFour);
            }
            if (giftCard.GiftCardMountFive > 0)
            {
                mounts.Add(giftCard.GiftCardMountFive);
            }

            context.Amount = mounts.FirstOrDefault();
            for(int i = 0; i < mounts.Count; i++)
            {
                createAmountsVariants(mounts[i], sl_Content, i);
            }

            scroll.Orientation = ScrollOrientation.Horizontal;
            scroll.Content = sl_Content;

            lbl_name.Text = giftCard.GiftCardName ?? "";
            lbl_name.TextColor = Color.FromHex("#333333");
            lbl_name.FontAttributes = FontAttributes.Bold;
            // Holds the id string that viewMore_Tapped reads when the name is tapped.
            lbl_name.BindingContext = giftCard.GiftCardId;
            lbl_name.GestureRecognizers.Add(viewMoreTap);
            lbl_name.Margin = new Thickness(5);
            sl_principal.Children.Add(lbl_name);
            sl_principal.Children.Add(scroll);

            return sl_principal;
        }

        /// <summary>
        /// The label's BindingContext holds the boxed decimal amount, which setMounts_tapped reads
        /// back. The chip at index 0 starts highlighted so it matches the default Amount set by
        /// addDetailGiftCard.
        /// </summary>
        private void createAmountsVariants(decimal amount, StackLayout sl_Amounts, int index)
        {
            CustomStackLayout sl_A = new CustomStackLayout();
            Label lbl_A = new Label();
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += setMounts_tapped;
            lbl_A.HorizontalTextAlignment = TextAlignment.Start;
            lbl_A.FontSize = 14;
            lbl_A.Margin = new Thickness(10);
            lbl_A.HorizontalOptions = LayoutOptions.Start;
            lbl_A.FontAttributes = FontAttributes.Bold;
            lbl_A.Text = $"{AppSettings.Business.MainCurrencySymbol} {amount}";
            lbl_A.HeightRequest = 22;
            lbl_A.TextColor = Color.FromHex("#303030");
            lbl_A.BindingContext = amount;
            sl_A.CornerRadius = 20;
            sl_A.Padding = new Thickness(5,0,5,0);
            sl_A.ColorThickness = Color.FromHex("#a8a8a8");
            sl_A.Color = Color.FromHex("#c4c4c4");
            sl_A.BackgroundColor = Color.FromHex("#c4c4c4");
            sl_A.Thickness = 1;
            sl_A.GestureRecognizers.Add(tap);

            if(index == 0)
            {
                sl_A.Color = Color.FromHex("#119e5a");
                sl_A.BackgroundColor = Color.FromHex("#119e5a");
                lbl_A.TextColor = Color.White;
            }

            sl_A.Children.Add(lbl_A);
            sl_Amounts.Children.Add(sl_A);
        }

        /// <summary>
        /// Finds the row's ItemGiftCard through the chip's parent and stores the tapped amount, or
        /// 0 if the label holds no decimal. It then resets every chip to grey and highlights the
        /// tapped one. It relies on each child of the container being a CustomStackLayout whose
        /// first child is a Label, as createAmountsVariants builds them.
        /// </summary>
        private void setMounts_tapped(object sender, EventArgs e)
        {
            var _sl_A = sender as CustomStackLayout;
            Label _lbl_A = _sl_A.Children.FirstOrDefault() as Label;
            StackLayout _sl_Amounts = _sl_A.Parent as StackLayout;
            ItemGiftCard _context = _sl_Amounts.BindingContext as ItemGiftCard;
            var amount = _lbl_A.BindingContext as decimal?;
            _context.Amount = amount ?? 0;
            foreach(var item in _sl_Amounts.Children)
            {
                var cs = item as CustomStackLayout;
                cs.Color = Color.FromHex("#c4c4c4");
                cs.BackgroundColor = Color.FromHex("#c4c4c4");
                (cs.Children.FirstOrDefault() as Label).TextColor = Color.FromHex("#303030");
            }
            _sl_A.Color = Color.FromHex("#119e5a");
            _sl_A.BackgroundColor = Color.FromHex("#119e5a");
            _lbl_A.TextColor = Color.White;
        }

        /// <summary>
        /// Tapping the image opens the detail page through the card id. A non-empty file name is
        /// appended to AppSettings.UrlS3; otherwise the embedded no-image picture is shown.
        /// </summary>
        private Xamarin.Forms.View getImageGiftCard(GiftCardVM giftCard)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            CachedImage image = new CachedImage();
            tap.Tapped += viewMore_Tapped;
            image.Aspect = Aspect.Fill;
            image.Margin = new Thickness(5);
            image.VerticalOptions = LayoutOptions.Start;
            image.HeightRequest = 90;
            image.WidthRequest = 90;
            image.DownsampleToViewSize = true;
            image.BindingContext = giftCard?.GiftCardId;
            image.Source = !string.IsNullOrEmpty(giftCard.GiftCardFilename) ? (ImageSource)(AppSettings.UrlS3 + giftCard.GiftCardFilename) : EmbeddedImage.getImageSource("noimage.png");
            image.GestureRecognizers.Add(tap);
            image.LoadingPlaceholder = "picture.png";
            
            return image;
        }

        /// <summary>
        /// Pairs each card with its position and groups by floor(index / itemCount). Index 7 with 5
        /// per page gives 1.4, floored to 1, so the card lands on the second page. Cards keep their
        /// list order within and across pages.
        /// </summary>
        private void groupingGiftCard()
        {
            if (paginacion != null)
            {
                paginacion = listGifCard.Select((x, index) => new { x, index }).GroupBy(x => (int)Math.Floor(x.index / (Double)itemCount)).Select(x => x.Select(y => y.x).ToList())
                               .ToList();
            }
        }

        /// <summary>
        /// Lays out a previous arrow, a scrolling row of numbered buttons and a next arrow, plus
        /// the sort icon for the top strip. Each button gets its own PageState with a zero-based
        /// NumberPage and Currentpage set to currentPage minus one. The button's background is
        /// bound one way to that PageState's BackgroundColor.
        /// </summary>
        private StackLayout populatePagination(bool isTop = false)
        {
            StackLayout sl_principal = new StackLayout();
            StackLayout sl_backListPages = new StackLayout();
            StackLayout sl_listPages = null;
            CachedImage img_firstItem = null;
            CachedImage img_secondItem = null;
            CachedImage image = new CachedImage();
            if (paginacion != null)
            {
                sl_principal = new StackLayout();
                var scroll = new ScrollView();
                sl_listPages = new StackLayout();
                sl_listPages.HorizontalOptions = LayoutOptions.CenterAndExpand;
                sl_listPages.Orientation = StackOrientation.Horizontal;
                sl_principal.Orientation = StackOrientation.Horizontal;
                sl_principal.HorizontalOptions = LayoutOptions.FillAndExpand;
                scroll.HorizontalOptions = LayoutOptions.CenterAndExpand;
                for (int i = 0; i < paginacion.Count; i++)
                {
                    sl_backListPages = new StackLayout();
                    var label = new Label();
                    var pageState = new PageState();
                    TapGestureRecognizer pageTap = new TapGestureRecognizer();
                    pageTap.Tapped += changePageTapped;
                    pageState.NumberPage = i;
                    pageState.Currentpage = currentPage - 1;
                    sl_listPages.Margin = new Thickness(5);
                    sl_backListPages.Padding = new Thickness(10, 5, 10, 5);
                    sl_backListPages.BindingContext = pageState;
                    // This binding is how updating Currentpage in the handlers changes what the
                    // strips show.
                    sl_backListPages.SetBinding(StackLayout.BackgroundColorProperty, "BackgroundColor", BindingMode.OneWay);
                    sl_backListPages.GestureRecognizers.Add(pageTap);
                    label.Text = (i + 1).ToString();
                    sl_backListPages.Children.Add(label);
                    sl_listPages.Children.Add(sl_backListPages);
                    pageStates.Add(pageState);
                }
                if (isTop)
                {
                    TapGestureRecognizer sortTap = new TapGestureRecognizer();
                    sortTap.Tapped += sortTapped;
                    image = getImage("sort.png", string.Empty, sortTap);
                    image.WidthRequest = 25;
                    image.HeightRequest = 25;
                    image.Margin = new Thickness(0, 0, 10, 0);
                }
                scroll.Orientation = ScrollOrientation.Horizontal;

                TapGestureRecognizer _previousIndicator = new TapGestureRecognizer();
                _previousIndicator.Tapped += Previous_Tapped;
                img_firstItem = getImage("previous.png", string.Empty, _previousIndicator);
                img_firstItem.Margin = new Thickness(5, 0, 0, 0);
                TapGestureRecognizer _nextIndicator = new TapGestureRecognizer();
                _nextIndicator.Tapped += Next_Tapped;
                img_secondItem = getImage("next.png", string.Empty, _nextIndicator);
                img_secondItem.Margin = new Thickness(0, 0, 5, 0);

                scroll.Content = sl_listPages;
                sl_principal.Children.Add(img_firstItem);
                sl_principal.Children.Add(scroll);
                sl_principal.Children.Add(img_secondItem);
                if (isTop)
                {
                    sl_principal.Children.Add(image);
                }
            }
            return sl_principal;
        }
        /// <summary>
        /// Returns a 15×15 embedded image wired to the given tap, at 0.8 opacity. An empty
        /// backColor gives a transparent background, and callers resize or re-margin the image as
        /// needed.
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
            image.BackgroundColor = string.IsNullOrEmpty(backColor) ? Color.Transparent : Color.FromHex(backColor);
            image.Opacity = 0.8;
            image.GestureRecognizers.Add(tap);
            image.DownsampleToViewSize = true;
            image.Margin = new Thickness(5);

            return image;
        }
    }
}

/*
 * Lets the user browse catalogs and nested categories, page through their products, filter by
 * price, rating and brand, sort the shown page and search with suggestions. OnAppearing calls
 * loadCatalogs, which fetches data and passes it to showElements; that draws catalog tiles through
 * buildCatalog, or category tiles and products through populateCategory, ShowProducs and
 * populatePagination. Each later fetch, whether from a tile, the back button, the filter popup or
 * a page change, is built from the shared fields currentCatalog, currentCategory, priceFrom,
 * priceTo, _rating and brands. The flags processing, isRefreshing and isViewMore gate taps,
 * overlapping loads and reloads after returning from pushed pages.
 */
using ECommerce.CustomControl;
using ECommerce.Extensions;
using FFImageLoading.Forms;
using Renberen;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Api = Renberen.Api;

namespace ECommerce.View.Catalog
{
    public partial class CatalogPage : ContentPage
    {
        #region variables
        /// <summary>
        /// Catalog codes from the last catalog-list fetch. showElements uses their count to choose
        /// between drawing tiles and opening the only catalog, and textButtonBack uses it to decide
        /// whether the back button shows.
        /// </summary>
        List<string> list_Catalogs = new List<string>();
        List<ProductVM> list_Product = new List<ProductVM>();
        /// <summary>
        /// Latest server response for the current category: its subcategories, brands, the products
        /// of one page and TotalPages. buildCatalog sets it to null while the catalog list is
        /// shown.
        /// </summary>
        CatalogVM categories = new CatalogVM();
        /// <summary>
        /// The catalog and category codes that every category request is built from. At a catalog's
        /// top level the category is the catalog code itself, so both fields hold the same value
        /// there.
        /// </summary>
        string currentCatalog = string.Empty;
        string currentCategory = string.Empty;
        /// <summary>
        /// Set while loadCatalogs runs, so a second call, such as a refresh tap during a load,
        /// returns at once. It is cleared on success and in the catch.
        /// </summary>
        bool isRefreshing = false;
        public NavigationPage Nav;
        View.Sort.SortPage sortedPage;
        /// <summary>
        /// True only while showElements runs. The category, catalog and back taps do nothing while
        /// it is set.
        /// </summary>
        private bool processing = false;
        private bool isViewMore = false;
        ECommerce.Model.FilterFields filterFields;
        /// <summary>
        /// The active price and rating filter. Both are sent with every category and page request,
        /// and UndoFilter resets them to 0 through loadCatalogs.
        /// </summary>
        int priceFrom;
        int priceTo;
        float _rating;
        /// <summary>
        /// Raises a change notification, so bindings on this page follow the filtered state, since
        /// the page is its own BindingContext. filteredEvent sets it and UndoFilter clears it.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                return _isFiltered;
            }
            set
            {
                _isFiltered = value;
                OnPropertyChanged(nameof(IsFiltered));
            }
        }
        /// <summary>
        /// isCancelSearch tells a running suggestion lookup to drop its answer. isSelected marks a
        /// text change made by picking a suggestion, so that change does not start a new lookup.
        /// </summary>
        bool isCancelSearch = false;
        bool isSelected = false;
        System.ComponentModel.BackgroundWorker workerSearch;
        System.Collections.ObjectModel.ObservableCollection<string> itemsSearch;
        private bool _isFiltered = false;
        /// <summary>
        /// Brands switched on in the filter popup. They are kept so populateBrands can switch them
        /// on again when the popup reopens.
        /// </summary>
        public List<string> SelectedBrands = new List<string>();
        /// <summary>
        /// The selected brands as a JSON array string from getSelectedBrands, or null or empty when
        /// none are chosen. It is sent as the Brand field of each request.
        /// </summary>
        string brands = null;
        /// <summary>
        /// Button states of both pagination bars. populatePagination refills this list on each
        /// render and ShowProducs clears it.
        /// </summary>
        List<Pagination.PageState> pageStates = new List<Pagination.PageState>();
        /// <summary>
        /// One-based number of the product page on screen. PageState values and button indexes are
        /// zero-based, so CurrentPage - 1 converts between them.
        /// </summary>
        int CurrentPage;
        #endregion
        public CatalogPage()
        {
            InitializeComponent();
            // The price title carries the business currency symbol.
            lbl_titlePrice.Text = AppResources.Extensions.Resources.GetString("prices") + " ( " + AppSettings.Business.MainCurrencySymbol + " )";
            IsFiltered = false;
            // The page is its own binding source, so XAML bindings can reach IsFiltered.
            BindingContext = this;
            itemsSearch = new System.Collections.ObjectModel.ObservableCollection<string>();
            list_ViewAutoComplete.ItemsSource = itemsSearch;

            // Suggestion lookups run through a BackgroundWorker. Cancellation support lets
            // txt_search_TextChanged call CancelAsync on a busy worker.
            workerSearch = new System.ComponentModel.BackgroundWorker();
            workerSearch.DoWork += workerSearch_DoWork;
            workerSearch.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// isViewMore is set just before pushing the sort, product, combo or search results page. On the way back,
        /// the reload is skipped so the shown page, sort and filter survive. The flag is cleared
        /// afterwards, so only that one return is skipped.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (!isViewMore)
            {
                content_popup.IsVisible = false;
                base.OnAppearing();
                // The sort page is recreated on each full load with the current NavigationPage,
                // and its sortedEvent is wired to SortedEvent.
                Nav = this.Parent as NavigationPage;
                sortedPage = new View.Sort.SortPage(this.Nav);
                sortedPage.sortedEvent += SortedEvent;
                // The empty catalog argument makes loadCatalogs fetch the catalog list again. A
                // normal return to this page therefore starts from the catalog level, not from the
                // category last shown.
                await loadCatalogs(string.Empty, currentCatalog);
            }
            isViewMore = false;
        }

        /// <summary>
        /// Runs when the sort page reports a choice. It reorders only categories.Products, the
        /// single page of products from the last fetch, on the client and redraws that page.
        /// isViewMore is set so the OnAppearing after the pop from the sort page keeps this order
        /// instead of reloading.
        /// </summary>
        void SortedEvent(Model.SortFields sortFields)
        {
            isViewMore = true;
            if (categories.Products != null && categories.Products.Count > 0)
            {
                switch (sortFields.type)
                {
                    // Price sorting uses the discounted value for products on offer. For example,
                    // a 100 item discounted to 60 sorts before an 80 item with no discount.
                    case Model.SortFields.SortType.PRICE:
                        if (sortFields.IsAsc)
                            categories.Products = categories.Products.OrderBy(x => x.WithDiscount ? x.DiscountValue : x.Price).ToList();
                        else
                            categories.Products = categories.Products.OrderByDescending(x => x.WithDiscount ? x.DiscountValue : x.Price).ToList();
                        break;
                    case Model.SortFields.SortType.PRODUCTNAME:
                        if (sortFields.IsAsc)
                            categories.Products = categories.Products.OrderBy(x => x.ProductName).ToList();
                        else
                            categories.Products = categories.Products.OrderByDescending(x => x.ProductName).ToList();
                        break;
                    // POINTS sorts by Rating and MOSTVIEWED sorts by ViewsCount. Any other type
                    // leaves the list as it is but still redraws it.
                    case Model.SortFields.SortType.POINTS:
                        if (sortFields.IsAsc)
                            categories.Products = categories.Products.OrderBy(x => x.Rating).ToList();
                        else
                            categories.Products = categories.Products.OrderByDescending(x => x.Rating).ToList();
                        break;
                    case Model.SortFields.SortType.MOSTVIEWED:
                        if (sortFields.IsAsc)
                            categories.Products = categories.Products.OrderBy(x => x.ViewsCount).ToList();
                        else
                            categories.Products = categories.Products.OrderByDescending(x => x.ViewsCount).ToList();
                        break;
                    default:
                        break;
                }
                // ShowProducs rebuilds the pagination bars from CurrentPage, so the page number
                // shown stays the same after sorting.
                ShowProducs(CurrentPage, categories.Products);
            }
        }
        #region EVENTS

        /// <summary>
        /// Reads the popup into the filterFields object created by icon_Search, closes the popup
        /// and runs filteredEvent, which stores the values and fetches page 1.
        /// </summary>
        private void btn_Filter_Clicked(object sender, EventArgs e)
        {
            int value = 0;
            float rat = 0;
            GeneralViews.Animation(sender as Label, 200);
            // getSelectedBrands returns null when no switch is on, so an empty string is stored
            // instead.
            filterFields.Brand = getSelectedBrands() ?? "";
            // The "{0:#}" format rounds the slider value to a whole number, so 12.6 becomes "13"
            // and then 13. A value of 0 formats as an empty string, TryParse fails and value is
            // set to 0.
            int.TryParse(string.Format("{0:#}", Range_price.LowerValue), out value);
            filterFields.PriceFrom = value;
            int.TryParse(string.Format("{0:#}", Range_price.UpperValue), out value);
            filterFields.PriceTo = value;
            // The rating control's value goes through its string form. If the parse fails, rat is
            // 0.
            float.TryParse(rating.Rating.ToString(), out rat);
            filterFields.Ratings = rat;
            content_popup.IsVisible = false;
            filteredEvent(filterFields);
        }

        private void txt_From_ValueChanged(object sender, TextChangedEventArgs e)
        {
            validateRange();
        }

        private void txt_To_ValueChanged(object sender, TextChangedEventArgs e)
        {
            validateRange();
        }

        /// <summary>
        /// Keeps the two labels in step with the slider while it moves, using the same rounding as
        /// btn_Filter_Clicked.
        /// </summary>
        private void Range_price_RangeChanging(object sender, EventArgs e)
        {
            lbl_To.Text = string.Format("{0:#}", Range_price.UpperValue);
            lbl_from.Text = string.Format("{0:#}", Range_price.LowerValue);
        }

        /// <summary>
        /// Reloads the current catalog and category with the stored price, rating and brand filter.
        /// </summary>
        private async void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            await loadCatalogs(currentCatalog, currentCategory, priceFrom, priceTo, _rating, brands);
        }

        /// <summary>
        /// Opens the filter popup. The brand switches are rebuilt from the current response each
        /// time. The first opening also creates filterFields and seeds the price labels from the
        /// slider.
        /// </summary>
        private void icon_Search(object sender, EventArgs e)
        {
            if (categories != null)
            {
                content_popup.IsVisible = true;
                populateBrands();
                if (filterFields == null)
                {
                    filterFields = new ECommerce.Model.FilterFields();
                    lbl_from.Text = string.Format("{0:#}", Range_price.LowerValue);
                    lbl_To.Text = string.Format("{0:#}", Range_price.UpperValue);
                    // On iOS the page gets 20 units of top padding the first time the popup is
                    // opened.
                    if (Device.RuntimePlatform.ToUpper() == "IOS")
                    {
                        this.Padding = new Thickness(0, 20, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Drops every filter. Brands are emptied here, and loadCatalogs stores the zero price and
        /// rating, so later page requests are unfiltered too.
        /// </summary>
        private async void UndoFilter_Tapped(object sender, EventArgs e)
        {
            IsFiltered = false;
            brands = string.Empty;
            SelectedBrands.Clear();
            await loadCatalogs(currentCatalog, currentCategory, 0, 0, 0, brands);
        }

        /// <summary>
        /// Opens a subcategory. The tapped tile's BindingContext is the CategoryVM set by
        /// populateCategory. Its code becomes currentCategory, and page 1 of it is fetched with the
        /// stored filter.
        /// </summary>
        private async void content_Category_Tapped(object sender, EventArgs e)
        {
            if (!processing)
            {
                try
                {
                    var cat = (sender as StackLayout).BindingContext as CategoryVM;
                    if (cat != null)
                    {
                        clearAll();
                        Function.showLoading(true, "pleaseWait");
                        currentCategory = cat.CategoryCode;
                        // This local request object is separate from the popup's filterFields
                        // field.
                        var filterFields = new ECommerce.Model.FilterFields()
                        {
                            Catalogo = currentCatalog,
                            Category = currentCategory,
                            PriceFrom = priceFrom,
                            PriceTo = priceTo,
                            Ratings = _rating,
                            Brand = brands,
                            PageIndex = 1,
                            PageSize = AppSettings.PageSizeInCatalogs
                        };
                        var catalogs = await Api.Categories.getCategories(filterFields);
                        categories = catalogs;
                        await showElements(categories);
                    }
                }
                catch (Exception)
                {
                    // On failure the flag is cleared and an error is shown. clearAll has already
                    // removed the tiles, so the tile list stays empty until another load.
                    processing = false;
                    Function.showError("errorProcess");
                }
            }
        }

        /// <summary>
        /// Moves up one level. The parent of the current category becomes currentCategory, and it
        /// is fetched from page 1 with the stored filter.
        /// </summary>
        private async void btn_Back_Clicked(object sender, EventArgs e)
        {
            if (!processing)
            {
                try
                {
                    clearAll();
                    // If currentCategory is not in categories.Categories, FirstOrDefault yields
                    // null and reading ParentCategory throws. The catch then reloads from the
                    // catalog list.
                    currentCategory = categories.Categories.Where(cat => cat.CategoryCode == currentCategory).FirstOrDefault().ParentCategory;
                    currentCategory = currentCategory.Equals(currentCatalog) ? currentCatalog : currentCategory;
                    Function.showLoading(true, "pleaseWait");

                    var filterFields = new ECommerce.Model.FilterFields()
                    {
                        Catalogo = currentCatalog,
                        Category = currentCategory,
                        PriceFrom = priceFrom,
                        PriceTo = priceTo,
                        Ratings = _rating,
                        Brand = brands,
                        PageIndex = 1,
                        PageSize = AppSettings.PageSizeInCatalogs
                    };
                    var catalogs = await Api.Categories.getCategories(filterFields);
                    categories = catalogs;
                    await showElements(categories);
                }
                catch (Exception)
                {
                    // An empty catalog argument sends loadCatalogs back to the catalog list rather
                    // than to a category.
                    await loadCatalogs(string.Empty, currentCatalog, priceFrom, priceTo, _rating, brands);
                }
            }
        }

        /// <summary>
        /// Opens a catalog. The tile's BindingContext is the catalog code string set by
        /// buildCatalog. The code becomes both the catalog and the category, so the catalog's top
        /// level is fetched from page 1.
        /// </summary>
        private async void contentLabel_Catalog_Tapped(object sender, EventArgs e)
        {
            if (!processing)
            {
                try
                {
                    var text = (sender as StackLayout).BindingContext as string;
                    if (!string.IsNullOrEmpty(text))
                    {
                        clearAll();
                        currentCatalog = text;
                        currentCategory = currentCatalog;
                        Function.showLoading(true, "pleaseWait");
                        var filterFields = new ECommerce.Model.FilterFields()
                        {
                            Catalogo = currentCatalog,
                            Category = currentCatalog,
                            PriceFrom = priceFrom,
                            PriceTo = priceTo,
                            Ratings = _rating,
                            Brand = brands,
                            PageIndex = 1,
                            PageSize = AppSettings.PageSizeInCatalogs
                        };

                        var catalogs = await Api.Categories.getCategories(filterFields);

                        categories = catalogs;
                        await showElements(categories);
                    }
                }
                catch (Exception)
                {
                    processing = false;
                    Function.showError("errorProcess");
                }
            }
        }

        /// <summary>
        /// Shows the clear button for any non-blank text and decides whether to ask for
        /// suggestions.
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
            // Text set by picking a suggestion skips the lookup. isSelected is cleared at the end,
            // so only that one change is skipped.
            if (!isSelected)
            {
                isCancelSearch = true;
                if (workerSearch.IsBusy)
                {
                    workerSearch.CancelAsync();
                }

                // Suggestions start at three characters: "ab" hides the list and "abc" starts a
                // lookup. If the worker is still busy after CancelAsync, no new lookup starts and
                // the list is hidden.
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

        /// <summary>
        /// Runs on the worker. It is async void, so the worker counts as finished at the first
        /// await. The isCancelSearch and text checks after the await decide whether the answer is
        /// shown.
        /// </summary>
        async void workerSearch_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!isCancelSearch)
            {
                var text = txt_search.Text;
                var AutoComplete = await Api.ProductsApi.AutoComplete(text, 1);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // This is checked again here because typing may have continued while the
                    // request was out. A result that arrives after a newer keystroke must not
                    // replace the list.
                    // The text is compared too: a newer lookup lowers the flag again, and an older
                    // answer that comes after it is stale.
                    if (!isCancelSearch && text == txt_search.Text)
                    {
                        itemsSearch.Clear();
                        AutoComplete.ForEach(x =>
                        {
                            itemsSearch.Add(x);
                        });
                        // The list is sized to fit every row. For example, 5 suggestions at a row
                        // height of 40 give a height of 200.
                        list_ViewAutoComplete.HeightRequest = itemsSearch.Count * list_ViewAutoComplete.RowHeight;
                        list_ViewAutoComplete.IsVisible = true;
                    }
                });
            }
            else
            {
                // A cancelled lookup hides the list on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => list_ViewAutoComplete.IsVisible = false);
            }
        }

        /// <summary>
        /// Clearing the text raises TextChanged, which hides the clear button and the suggestion
        /// list.
        /// </summary>
        private void btn_ClearSearch_Clicked(object sender, EventArgs e)
        {
            txt_search.Text = string.Empty;
        }

        /// <summary>
        /// The search button and the keyboard's Completed event both run the same search.
        /// </summary>
        private async void btn_Buscar_Clicked(object sender, EventArgs e)
        {
            await searchProduct();
        }

        private async void txt_search_Completed(object sender, EventArgs e)
        {
            await searchProduct();
        }

        async private Task searchProduct()
        {
            list_ViewAutoComplete.IsVisible = false;
            Function.showLoading(true, "pleaseWait");
            // The search uses only the typed text. The catalog, category and filter fields play no
            // part in it.
            var list = await Api.ProductsApi.searchProducts(txt_search.Text, 1);
            // The NavigationPage is the direct parent; otherwise it is taken three levels up the
            // parent chain.
            var nav = this.Parent is NavigationPage ? this.Parent as NavigationPage : this.Parent.Parent.Parent as NavigationPage;
            // With no results nothing is pushed, and only the loading indicator is hidden.
            if (list != null && list.Count > 0)
            {
                // The OnAppearing on return from the results page does not reload.
                isViewMore = true;
                await nav.PushAsync(new Products.ProductsPage(list) { Nav = nav, Title = AppResources.Extensions.Resources.GetString("searchResult") });
            }
            Function.showLoading(false, "");
        }

        /// <summary>
        /// isSelected is set before the text changes, so the TextChanged this raises does not start
        /// another lookup.
        /// </summary>
        private void list_ViewAutoComplete_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            isSelected = true;
            txt_search.Text = e.SelectedItem as string;
            list_ViewAutoComplete.IsVisible = false;
        }

        #endregion

        #region METHODS PRIVATE
        /// <summary>
        /// Keeps the typed price range ordered and non-negative, then moves the slider to it. The
        /// labels are read as integers, and a failed parse leaves 0.
        /// </summary>
        private void validateRange()
        {
            int to = 1;
            int from = 2;
            int.TryParse(lbl_To.Text ?? "1000", out to);
            int.TryParse(lbl_from.Text ?? "1", out from);

            // If the upper bound is not above the lower one, the upper label is raised to two
            // above it: from 50 and to 40 sets the label to 52. The slider still receives the to
            // value read before this change.
            if (to <= from)
            {
                lbl_To.Text = (from + 2).ToString();
            }
            // Negative inputs reset the labels to 2 and 1.
            if (to < 0)
            {
                lbl_To.Text = "2";
            }
            if (from < 0)
            {
                lbl_from.Text = "1";
            }
            // The change handlers are detached while the slider is set and reattached afterwards.
            // This stops Range_price_RangeChanging from rewriting the labels from the slider in
            // the middle of this edit.
            Range_price.LowerValueChanged -= Range_price_RangeChanging;
            Range_price.UpperValueChanged -= Range_price_RangeChanging;
            Range_price.LowerValue = from;
            Range_price.UpperValue = to;
            Range_price.LowerValueChanged += Range_price_RangeChanging;
            Range_price.UpperValueChanged += Range_price_RangeChanging;

        }

        /// <summary>
        /// Stores the popup's values as the active filter, so paging, category taps and the back
        /// button keep using them. It then fetches page 1 of the current category with them.
        /// </summary>
        async void filteredEvent(ECommerce.Model.FilterFields filterFields)
        {
            clearAll();
            IsFiltered = true;
            priceFrom = filterFields.PriceFrom;
            priceTo = filterFields.PriceTo;
            _rating = filterFields.Ratings;
            brands = filterFields.Brand;
            Function.showLoading(true, "pleaseWait");
            var filter = new ECommerce.Model.FilterFields()
            {
                Catalogo = currentCatalog,
                Category = currentCategory,
                PriceFrom = priceFrom,
                PriceTo = priceTo,
                Ratings = _rating,
                Brand = brands,
                PageIndex = 1,
                PageSize = AppSettings.PageSizeInCatalogs
            };
            var catalogs = await Api.Categories.getCategories(filter);

            categories = catalogs;
            await showElements(categories);
        }

        /// <summary>
        /// Each brand row from populateBrands is a horizontal StackLayout with the Switch at index
        /// 0 and the brand Label at index 1. The rows must keep that order.
        /// </summary>
        string getSelectedBrands()
        {
            string brands = null;
            List<string> listBrands = new List<string>();
            foreach (var child in content_Brands.Children)
            {
                StackLayout item = child as StackLayout;
                Switch sw = item.Children[0] as Switch;
                Label lbl = item.Children[1] as Label;
                if (sw.IsToggled)
                {
                    listBrands.Add(lbl.Text);
                }
            }
            // The popup opens again with these switched on.
            SelectedBrands = listBrands;
            if (listBrands.Count > 0)
            {
                // Two brands A and B become the string ["A","B"]. With none selected the method
                // returns null.
                brands = Newtonsoft.Json.JsonConvert.SerializeObject(listBrands);
            }
            return brands;
        }

        /// <summary>
        /// Rebuilds one switch-and-label row per brand in the current response, and switches on any
        /// brand found in SelectedBrands.
        /// </summary>
        void populateBrands()
        {
            content_Brands.Children.Clear();
            foreach (var item in categories?.Brands)
            {
                StackLayout st = new StackLayout();
                Switch sw = new Switch();
                Label txt = new Label();
                st.Orientation = StackOrientation.Horizontal;
                sw.VerticalOptions = LayoutOptions.Center;
                if (SelectedBrands != null && SelectedBrands.Contains(item))
                    sw.IsToggled = true;
                txt.VerticalOptions = LayoutOptions.Center;
                txt.Text = item;
                st.Children.Add(sw);
                st.Children.Add(txt);
                content_Brands.Children.Add(st);
            }

        }

        /// <summary>
        /// The central loader. An empty catalog fetches the catalog list. Otherwise the catalog,
        /// category, price and rating arguments are stored as the current state and page 1 of that
        /// category is fetched. The brands argument goes into this request only and is not copied
        /// into the brands field.
        /// </summary>
        private async Task loadCatalogs(string catalog, string category, int priceFrom = 0, int priceTo = 0, float rating = 0, string brands = "")
        {
            if (!isRefreshing)
            {
                try
                {
                    this.Title = AppResources.Extensions.Resources.GetString("catalog");

                    isRefreshing = true;
                    clearAll();
                    Function.showLoading(true, "pleaseWait");
                    if (string.IsNullOrEmpty(catalog))
                    {
                        // showElements decides from the count whether to draw tiles or to open the
                        // single catalog.
                        list_Catalogs = await Api.Categories.getCatalogs();
                        await showElements(list_Catalogs);
                    }

                    else
                    {
                        currentCatalog = catalog;
                        currentCategory = category;
                        this.priceFrom = priceFrom;
                        this.priceTo = priceTo;
                        this._rating = rating;
                        Function.showLoading(true, "pleaseWait");
                        var filterFields = new ECommerce.Model.FilterFields()
                        {
                            Catalogo = currentCatalog,
                            Category = currentCategory,
                            PriceFrom = priceFrom,
                            PriceTo = priceTo,
                            Ratings = rating,
                            Brand = brands,
                            PageIndex = 1,
                            PageSize = AppSettings.PageSizeInCatalogs
                        };
                        var catalogs = await Api.Categories.getCategories(filterFields);
                        categories = catalogs;
                        await showElements(categories);
                    }

                    // Reset only after showElements has finished drawing, so no load can start
                    // while another is still drawing.
                    isRefreshing = false;
                }
                catch (Exception)
                {
                    processing = false;
                    isRefreshing = false;
                    Function.showError("errorProcess");
                }
            }
        }

        /// <summary>
        /// Empties only the catalog and category tiles. populateCategory, buildCatalog and
        /// ShowProducs clear the products and pagination bars.
        /// </summary>
        void clearAll()
        {
            content_catalogs.Children.Clear();

        }

        /// <summary>
        /// Draws whichever result it is given: a list of catalog codes or a CatalogVM. Any other
        /// value, including null from a fetch, draws nothing new, but the controls, title, back
        /// button and loading indicator are still updated.
        /// </summary>
        async Task showElements(object element)
        {
            processing = true;
            if (element != null)
            {
                if (element is List<string>)
                {
                    list_Catalogs = element as List<string>;
                    // Several catalogs are shown as tiles. Exactly one is opened at once by
                    // fetching its top level. With none, nothing is drawn.
                    if (list_Catalogs.Count > 1)
                    {
                        currentCategory = currentCatalog;
                        buildCatalog(list_Catalogs);
                    }
                    else if (list_Catalogs.Count == 1)
                    {
                        currentCategory = currentCatalog = list_Catalogs.FirstOrDefault();
                        var catalogs = await Api.Categories.getCategories(new ECommerce.Model.FilterFields() { Catalogo = currentCatalog, Category = currentCatalog, PriceFrom = priceFrom, PriceTo = priceTo, Ratings = _rating, Brand = brands, PageIndex = 1, PageSize = AppSettings.PageSizeInCatalogs });
                        categories = catalogs;
                        if (categories != null)
                        {
                            populateCategory(categories);
                        }
                    }
                }
                else if (element is CatalogVM)
                {
                    categories = element as CatalogVM;
                    populateCategory(categories);
                }
            }
            showControls(true);
            processing = false;
            textButtonBack();
            Function.showLoading(false, "");
        }

        /// <summary>
        /// Sets the title to the name of the current category. When the category is not in the
        /// list, for example at a catalog's top level or when categories is null, the generic
        /// catalog title is used.
        /// </summary>
        void textButtonBack()
        {
            this.Title = categories?.Categories?.Find(x => x.CategoryCode.Equals(currentCategory))?.CategoryName ?? AppResources.Extensions.Resources.GetString("catalog");

            // Back is hidden while no CatalogVM is shown. With one catalog or fewer, it shows only
            // when the current category has a parent. With several catalogs it always shows,
            // because the catalog list sits above the top category.
            if (categories != null && categories.Categories!= null)
            {
                if (list_Catalogs != null && list_Catalogs.Count <= 1)
                {
                    if (!string.IsNullOrEmpty(categories.Categories.Find(x => x.CategoryCode.Equals(currentCategory))?.ParentCategory))
                        btn_Back.IsVisible = true;
                    else
                        btn_Back.IsVisible = false;
                    
                }
                else
                    btn_Back.IsVisible = true;
            }
            else
                btn_Back.IsVisible = false;

        }

        /// <summary>
        /// Draws the children of the current category as tiles, then resets to page 1 and draws the
        /// products that came with the response.
        /// </summary>
        void populateCategory(CatalogVM categories)
        {
            content_catalogs.Children.Clear();

            if (categories.Categories != null)
            {
                // The tiles are the categories whose ParentCategory equals currentCategory. At a
                // catalog's top level, that value is the catalog code.
                var catList = categories.Categories.Where(x => x.ParentCategory.Equals(currentCategory.Equals(currentCatalog) ? currentCatalog : currentCategory)).ToList();
                if (catList != null)
                {
                    foreach (var item in catList)
                    {
                        var tapGestureRecognizer = new TapGestureRecognizer();
                        StackLayout content = new StackLayout();
                        CustomLabel txt = new CustomLabel();
                        Image img = new Image();
                        Frame frame = new Frame();

                        tapGestureRecognizer.Tapped += content_Category_Tapped; ;
                        frame.HasShadow = GeneralViews.HasShadow();
                        frame.CornerRadius = 0;
                        frame.Padding = frame.Margin = 0;
                        content.Orientation = StackOrientation.Horizontal;
                        content.Padding = new Thickness(10);
                        content.BackgroundColor = Color.White;
                        // content_Category_Tapped reads this CategoryVM back from the tile.
                        content.BindingContext = item;
                        content.GestureRecognizers.Add(tapGestureRecognizer);
                        txt.TextColor = Xamarin.Forms.Color.FromHex("#4b4b4b");
                        txt.Margin = new Thickness(15, 0, 0, 0);
                        // Categories without a name show their code.
                        txt.Text = string.IsNullOrEmpty(item.CategoryName) ? item.CategoryCode : item.CategoryName;
                        txt.FontAttributes = FontAttributes.Bold;
                        txt.HorizontalOptions = LayoutOptions.StartAndExpand;
                        txt.VerticalOptions = LayoutOptions.Center;

                        img.Aspect = Aspect.AspectFit;
                        img.VerticalOptions = LayoutOptions.Center;
                        img.HorizontalOptions = LayoutOptions.EndAndExpand;
                        img.Source = EmbeddedImage.getImageSource("showMore.png");
                        img.WidthRequest = 30;
                        img.WidthRequest = 30;
                        content.Children.Add(txt);
                        content.Children.Add(img);
                        frame.Content = content;
                        content_catalogs.Children.Add(frame);
                    }
                }
            }

            // A new category always starts at page 1. The old products and bars are removed even
            // when the new response has no products.
            CurrentPage = 1;
            main_Content.Children.Clear();
            main_NumberPage.Children.Clear();
            bottomContentNumberPage.Children.Clear();
            if (categories.Products != null && categories.Products.Count > 0)
            {
                ShowProducs(CurrentPage, categories.Products);
            }
        }

        /// <summary>
        /// Draws one tile per catalog code, labelled by position starting at 1, with the code as
        /// its BindingContext for contentLabel_Catalog_Tapped. It clears products and pagination
        /// and sets categories to null, which hides the back button.
        /// </summary>
        void buildCatalog(List<string> list)
        {
            content_catalogs.Children.Clear();
            main_Content.Children.Clear();
            main_NumberPage.Children.Clear();
            bottomContentNumberPage.Children.Clear();
            categories = null;
            int i = 1;
            foreach (var item in list)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                StackLayout content = new StackLayout();
                CustomLabel txt = new CustomLabel();
                Image img = new Image();
                Frame frame = new Frame();

                frame.HasShadow = GeneralViews.HasShadow();
                frame.CornerRadius = 0;
                frame.Padding = frame.Margin = 0;
                tapGestureRecognizer.Tapped += contentLabel_Catalog_Tapped;
                content.Orientation = StackOrientation.Horizontal;
                content.Padding = new Thickness(10);
                content.BackgroundColor = Color.White;
                content.BindingContext = item;
                content.GestureRecognizers.Add(tapGestureRecognizer);
                txt.TextColor = Xamarin.Forms.Color.FromHex("#4b4b4b");
                txt.Margin = new Thickness(15, 0, 0, 0);
                txt.Text = string.Format("Catálogo {0}", i);
                txt.FontAttributes = FontAttributes.Bold;

                img.Aspect = Aspect.AspectFit;
                img.VerticalOptions = LayoutOptions.Center;
                img.HorizontalOptions = LayoutOptions.EndAndExpand;
                img.Source = EmbeddedImage.getImageSource("showMore.png");
                img.WidthRequest = 30;
                img.WidthRequest = 30;
                i++;
                content.Children.Add(txt);
                content.Children.Add(img);
                frame.Content = content;
                content_catalogs.Children.Add(frame);
            }
        }

        /// <summary>
        /// Shows or hides the tile list, the top pagination bar and the product area together.
        /// </summary>
        void showControls(bool isVisible)
        {
            content_catalogs.IsVisible = isVisible;
            main_NumberPage.IsVisible = isVisible;
            contentProduct.IsVisible = isVisible;
        }

        /// <summary>
        /// Taps are ignored while main_Content is fading, which covers the 600 ms fade-out and 600
        /// ms fade-in in GetProducs. This stops repeated taps from stacking page changes.
        /// Next on the last page and Previous on the first do nothing.
        /// </summary>
        async void Next_Tapped(object sender, EventArgs e)
        {
            if (!main_Content.AnimationIsRunning("FadeTo") && CurrentPage < categories.TotalPages)
            {
                GeneralViews.Animation(sender as CachedImage, 200);
                CurrentPage++;
                // The bar buttons bind their background and text colours to these states. Each
                // state holds the zero-based current page, so page 3 is stored as 2.
                foreach (var state in pageStates)
                {
                    state.Currentpage = CurrentPage - 1;
                }
                await GetProducs(CurrentPage);
            }
        }

        /// <summary>
        /// Mirrors Next_Tapped. The states are set to the new zero-based page before the fetch, so
        /// going back from page 3 leaves them at 1.
        /// </summary>
        async void Previous_Tapped(object sender, EventArgs e)
        {
            if (!main_Content.AnimationIsRunning("FadeTo") && CurrentPage > 1)
            {
                GeneralViews.Animation(sender as CachedImage, 200);
                CurrentPage--;
                foreach (var state in pageStates)
                {
                    state.Currentpage = CurrentPage - 1;
                }
                await GetProducs(CurrentPage);
            }
        }

        /// <summary>
        /// Opens the sort page built in OnAppearing, and isViewMore keeps the return from
        /// reloading. PushAsync is not awaited, so the image is enabled again as soon as the push
        /// starts.
        /// </summary>
        void sortTapped(object sender, EventArgs e)
        {
            isViewMore = true;
            (sender as CachedImage).IsEnabled = false;
            var cached = sender as CachedImage;
            Nav.PushAsync(sortedPage);
            cached.IsEnabled = true;
        }

        void btn_CancelSorted_Clicked(object sender, EventArgs e)
        {
            content_popup.IsVisible = false;
        }

        /// <summary>
        /// Jumps to the tapped page button. Button states are zero-based and CurrentPage is
        /// one-based: tapping the button labelled 3 gives NumberPage 2 and CurrentPage 3.
        /// </summary>
        async void changePageTapped(object sender, EventArgs e)
        {
            if (!main_Content.AnimationIsRunning("FadeTo"))
            {
                var state = (sender as StackLayout).BindingContext as Pagination.PageState;
                state.Currentpage = state.NumberPage;
                // Tapping the page already shown does nothing more.
                if (CurrentPage == state.Currentpage + 1)
                {
                    return;
                }
                foreach (var st in pageStates)
                {
                    st.Currentpage = state.NumberPage;
                }

                CurrentPage = state.NumberPage + 1;
                await GetProducs(CurrentPage);
            }
        }

        /// <summary>
        /// Opens the product under the tapped view, read from its BindingContext. "COMBO" products
        /// open the combo page and every other type opens the detail page. isViewMore keeps the
        /// catalog as it is on return.
        /// </summary>
        void viewMore_Tapped(object sender, EventArgs e)
        {
            var view = sender as Xamarin.Forms.View;
            view.IsEnabled = false;
            var pro = view.BindingContext as ProductInCatalog;
            isViewMore = true;
            switch (pro.ProductType)
            {
                case "COMBO":
                    Nav.PushAsync(new ProductsComboTabbed.ProductsComboTabbedPage(pro.ProductCode));
                    break;
                case "PRODUCT":
                    Nav.PushAsync(new ProductDetail.ProductDetailPage(pro.ProductCode));
                    break;
                default:
                    Nav.PushAsync(new ProductDetail.ProductDetailPage(pro.ProductCode));
                    break;
            }
            view.IsEnabled = true;
        }

        /// <summary>
        /// Adds the heart's product to the wish list. The API returns a success flag and a message,
        /// and the message is shown as a success or an error to match the flag.
        /// </summary>
        async void wishList_Tapped(object sender, EventArgs e)
        {
            Function.showLoading(true, "addingToWishList");
            var wishList = await Api.WishList.InsertWish(((sender as CachedImage).BindingContext as ProductInCatalog).ProductCode);
            if (wishList.Item1)
            {
                Function.showSuccess(wishList.Item2);
            }
            else
            {
                Function.showError(wishList.Item2);
            }

        }

        /// <summary>
        /// Fetches and draws one page of the current category with the stored filter. The product
        /// area fades out over 600 ms before the request and back in over 600 ms after it, and the
        /// fade also blocks page taps.
        /// </summary>
        async Task GetProducs(int pageIndex)
        {
            Function.showLoading(true, "pleaseWait");
            await main_Content.FadeTo(0, 600, Easing.SpringIn);
            // A null brands value is sent as an empty JSON array. The other requests send the
            // field as it is.
            var filterFields = new ECommerce.Model.FilterFields()
            {
                Catalogo = currentCatalog,
                Category = currentCategory,
                PriceFrom = priceFrom,
                PriceTo = priceTo,
                Ratings = _rating,
                Brand = brands ?? "[]",
                PageIndex = pageIndex,
                PageSize = AppSettings.PageSizeInCatalogs
            };
            var catalogs = await Api.Categories.getCategories(filterFields);
            // The response replaces categories, so a later sort reorders this page.
            categories = catalogs;
            // When the response has no product list, the products drawn before stay in place and
            // fade back in.
            if (categories?.Products != null)
            {
                ShowProducs(pageIndex, categories.Products);
            }

            Function.showLoading(false, "");
            await main_Content.FadeTo(1, 600, Easing.SpringOut);
        }

        /// <summary>
        /// Redraws the product area and both pagination bars. The bars read CurrentPage and
        /// categories.TotalPages, so both must be current before this is called.
        /// </summary>
        private void ShowProducs(int pageIndex, List<ProductInCatalog> products)
        {
            main_Content.Children.Clear();
            main_NumberPage.Children.Clear();
            bottomContentNumberPage.Children.Clear();
            // The states of the bars being replaced go with them.
            pageStates.Clear();

            if (products.Count > 0)
            {
                // The top bar gets the sort icon; the bottom bar does not.
                main_NumberPage.Children.Add(populatePagination(true));
                bottomContentNumberPage.Children.Add(populatePagination());

                foreach (var item in products)
                {
                    // Null entries in the list are skipped.
                    if (item != null)
                    {
                        StackLayout stGeneral = new StackLayout();
                        stGeneral.BackgroundColor = Color.White;
                        stGeneral.HorizontalOptions = LayoutOptions.FillAndExpand;
                        stGeneral.Margin = 0;
                        stGeneral.Padding = 0;

                        #region Frame
                        Frame frame = new Frame();
                        frame.HasShadow = GeneralViews.HasShadow();
                        frame.CornerRadius = 0;
                        frame.Padding = new Thickness(2);
                        frame.Margin = new Thickness(5, 0);
                        #endregion

                        #region Agregar content
                        stGeneral.Children.Add(createContentItem(item));
                        #endregion

                        frame.Content = stGeneral;
                        main_Content.Children.Add(frame);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one product card: a heart at the top that adds the product to the wish list, then
        /// a row with the image and rating on the left and the text details on the right. The
        /// product is the heart's BindingContext, which wishList_Tapped reads.
        /// </summary>
        Xamarin.Forms.View createContentItem(ProductInCatalog product)
        {
            StackLayout stInformation = new StackLayout();
            CachedImage wishList;
            StackLayout wishContent = new StackLayout();
            TapGestureRecognizer tp;
            StackLayout stContentDetails = new StackLayout();

            wishContent.Spacing = 0;
            stContentDetails.Padding = new Thickness(10);
            stContentDetails.Orientation = StackOrientation.Horizontal;
            stContentDetails.HorizontalOptions = LayoutOptions.FillAndExpand;
            stContentDetails.Spacing = 0;

            #region Imagen
            stInformation.HorizontalOptions = LayoutOptions.Start;
            stInformation.VerticalOptions = LayoutOptions.Center;
            stInformation.Children.Add(getImageProducts(product));
            #endregion

            #region Puntos
            stInformation.Children.Add(GeneralViews.BindRating((double)product.Rating, 15, true));
            #endregion

            tp = new TapGestureRecognizer();
            tp.Tapped += wishList_Tapped;
            wishList = getImage("heart.png", "", tp);
            wishList.WidthRequest = 30;
            wishList.HeightRequest = 30;
            wishList.HorizontalOptions = LayoutOptions.End;
            wishList.BindingContext = product;
            stContentDetails.Children.Add(stInformation);
            stContentDetails.Children.Add(addDetailProducts(product));
            wishContent.Children.Add(wishList);
            wishContent.Children.Add(stContentDetails);
            return wishContent;
        }

        /// <summary>
        /// Builds the name, description, price and offer labels. They share one tap recognizer that
        /// opens the product. viewMore_Tapped finds the product through the BindingContext set on
        /// stDetail, which the labels inherit.
        /// </summary>
        Xamarin.Forms.View addDetailProducts(ProductInCatalog product)
        {
            StackLayout stDetail = new StackLayout();
            Label lblName = new Label();
            CustomLabel lblPrice = new CustomLabel();
            Label lblOferta = new Label();
            Button btn_ViewDetails = new Button();
            Label lbl_Description = new Label();
            TapGestureRecognizer tap = new TapGestureRecognizer();
            string unescaped = string.Empty;

            tap.Tapped += viewMore_Tapped;
#region Datos del producto
            stDetail.VerticalOptions = LayoutOptions.FillAndExpand;
            stDetail.BindingContext = product;

            lblName.Text = (product.ProductName ?? "");
            lblName.TextColor = Xamarin.Forms.Color.FromHex("#333333");
            lblName.FontAttributes = FontAttributes.Bold;
            lblName.GestureRecognizers.Add(tap);

            lblPrice.Text = string.Format("{0} : {1} {2}", AppResources.Extensions.Resources.GetString("price"), AppSettings.Business.MainCurrencySymbol, product.Price);
            lblPrice.TextColor = Xamarin.Forms.Color.FromHex("#333333");
            lblPrice.HorizontalOptions = LayoutOptions.Start;
            lblPrice.FontAttributes = FontAttributes.Bold;
            lblPrice.FontSize = 16;
            lblPrice.GestureRecognizers.Add(tap);
            // For a discounted product, the regular price is underlined and an offer line with
            // DiscountValue is added under it.
            if (product.WithDiscount)
            {
                lblPrice.Underline = true;
                lblOferta.TextColor = Xamarin.Forms.Color.FromHex("#111111");
                lblOferta.HorizontalOptions = LayoutOptions.Start;
                lblOferta.FontAttributes = FontAttributes.Bold;
                lblOferta.GestureRecognizers.Add(tap);
                lblOferta.FontSize = 16;
                lblOferta.Text = string.Format("{0} : {1} {2}", AppResources.Extensions.Resources.GetString("offer"), AppSettings.Business.MainCurrencySymbol, product.DiscountValue);
            }

            btn_ViewDetails.TextColor = Xamarin.Forms.Color.FromHex("#257ce8");
            btn_ViewDetails.BackgroundColor = Color.Transparent;
            btn_ViewDetails.HorizontalOptions = LayoutOptions.StartAndExpand;
            btn_ViewDetails.VerticalOptions = LayoutOptions.Center;
            lbl_Description.HorizontalOptions = LayoutOptions.Center;
            lbl_Description.VerticalOptions = LayoutOptions.Start;
            lbl_Description.GestureRecognizers.Add(tap);
            if (!string.IsNullOrEmpty(product.ProductDescription))
            {
                ///Decodificar el HTML
                unescaped = product.ProductDescription.HtmlToString();
                // The description is converted from HTML to text and cut to its first 100
                // characters, with " ..." appended when it is longer, then HTML-decoded. A
                // 250-character text shows 100 characters and the ellipsis; an 80-character text
                // shows in full.
                lbl_Description.Text = System.Net.WebUtility.HtmlDecode(unescaped.Substring(0, Math.Min(100, unescaped.Length)) + (unescaped.Length <= 100 ? string.Empty : " ..."));
            }

            stDetail.Children.Add(lblName);
            stDetail.Children.Add(lbl_Description);
            stDetail.Children.Add(lblPrice);
            if (product.WithDiscount)
            {
                stDetail.Children.Add(lblOferta);

            }
            #endregion
            return stDetail;
        }

        /// <summary>
        /// Builds one pagination bar: a previous arrow, a horizontally scrolling row of numbered
        /// page buttons, a next arrow and, on the top bar, the sort icon. Without products, or with
        /// zero TotalPages, an empty StackLayout is returned.
        /// </summary>
        StackLayout populatePagination(bool isTop = false)
        {
            StackLayout stPagination = new StackLayout();
            StackLayout content = new StackLayout();
            ScrollView sv_content_Button;
            StackLayout content_buttons = null;
            CachedImage arrow = null;
            CachedImage arrow2 = null;
            TapGestureRecognizer tp;
            Label txt;
            Pagination.PageState page;
            CachedImage imageSort = new CachedImage();

            if (categories?.Products != null && categories.TotalPages > 0)
            {
                stPagination = new StackLayout();
                sv_content_Button = new ScrollView();
                content_buttons = new StackLayout();
                content_buttons.Orientation = StackOrientation.Horizontal;
                stPagination.Orientation = StackOrientation.Horizontal;
                stPagination.HorizontalOptions = LayoutOptions.FillAndExpand;
                content_buttons.HorizontalOptions = LayoutOptions.CenterAndExpand;
                sv_content_Button.HorizontalOptions = LayoutOptions.CenterAndExpand;


                // Buttons are labelled 1 to TotalPages, while each PageState holds the zero-based
                // number. Currentpage is set to CurrentPage - 1, so each state knows which page is
                // shown.
                for (int i = 0; i < categories.TotalPages; i++)
                {
                    content = new StackLayout();
                    txt = new Label();
                    page = new Pagination.PageState();
                    tp = new TapGestureRecognizer();
                    page.NumberPage = i;
                    page.Currentpage = CurrentPage - 1;
                    tp.Tapped += changePageTapped;

                    content_buttons.Margin = new Thickness(5);
                    content.Padding = new Thickness(10, 5, 10, 5);
                    content.BindingContext = page;
                    // The button's background and text colours are bound two-way to its PageState.
                    content.SetBinding(BackgroundColorProperty, "BackgroundColor", BindingMode.TwoWay);
                    content.GestureRecognizers.Add(tp);
                    content.Children.Add(txt);
                    txt.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.TwoWay);
                    txt.Text = (i + 1).ToString();
                    content_buttons.Children.Add(content);
                    // Each call appends one state per page. ShowProducs builds two bars (top and
                    // bottom), so every render holds 2 × TotalPages entries, and Next, Previous and
                    // page taps update all of them.
                    pageStates.Add(page);
                }

                if (isTop)
                {
                    tp = new TapGestureRecognizer();
                    tp.Tapped += sortTapped;
                    imageSort = getImage("sort.png", string.Empty, tp);
                    imageSort.WidthRequest = 25;
                    imageSort.HeightRequest = 25;
                    imageSort.Margin = new Thickness(0, 0, 10, 0);
                }
                sv_content_Button.Orientation = ScrollOrientation.Horizontal;
                tp = new TapGestureRecognizer();
                tp.Tapped += Previous_Tapped;
                arrow = getImage("previous.png", string.Empty, tp);
                arrow.Margin = new Thickness(5, 0, 0, 0);
                tp = new TapGestureRecognizer();
                tp.Tapped += Next_Tapped;
                arrow2 = getImage("next.png", string.Empty, tp);
                arrow2.Margin = new Thickness(0, 0, 5, 0);
                sv_content_Button.Content = content_buttons;
                stPagination.Children.Add(arrow);
                stPagination.Children.Add(sv_content_Button);
                stPagination.Children.Add(arrow2);
                if (isTop)
                {
                    stPagination.Children.Add(imageSort);
                }

                // The scroll to the current button is posted to the main thread, so it runs after
                // ShowProducs has put the bar on the page. On page 4 it centres Children[3], the
                // button labelled 4.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (CurrentPage > 0)
                    {
                        await sv_content_Button.ScrollToAsync(content_buttons.Children[CurrentPage - 1], ScrollToPosition.Center, false);
                    }
                });
            }
            return stPagination;
        }

        /// <summary>
        /// Returns the product's tappable thumbnail. A FeaturedImage path is appended to
        /// AppSettings.UrlS3. Otherwise the image marked Featured is used, or else the first image,
        /// and with no images an embedded placeholder is shown. A loading placeholder shows while
        /// the download runs.
        /// </summary>
        Xamarin.Forms.View getImageProducts(ProductInCatalog product)
        {
            ProductImagesVM image;
            var tapGestureRecognizer = new TapGestureRecognizer();
            CachedImage img = new CachedImage();
            tapGestureRecognizer.Tapped += viewMore_Tapped;
            img.Aspect = Aspect.AspectFit;
            img.Margin = new Thickness(5);
            img.VerticalOptions = LayoutOptions.Start;
            img.HeightRequest = 90;
            img.WidthRequest = 90;
            img.DownsampleToViewSize = true;
            img.BindingContext = product;
            img.GestureRecognizers.Add(tapGestureRecognizer);
            img.LoadingPlaceholder = "picture.png";
            if (!string.IsNullOrEmpty(product.FeaturedImage))
            {
                img.Source = AppSettings.UrlS3 + product.FeaturedImage;
                return img;
            }
            else if (product != null && product.images != null)
            {
                image = product.images.Find(x => x.Featured) ?? product.images.FirstOrDefault();
                if (image != null)
                {
                    img.Source = AppSettings.UrlS3 + image.ResourceLink;
                }
                else
                {
                    img.Source = EmbeddedImage.getImageSource("noimage.png");
                }
            }
            else
            {
                img.Source = EmbeddedImage.getImageSource("noimage.png");
            }
            return img;
        }

        /// <summary>
        /// Builds a small tappable embedded image. Callers set their own size over the 15 by 15
        /// default. An empty backColor gives a transparent background; any other value is parsed as
        /// hex.
        /// </summary>
        CachedImage getImage(string nameImage, string backColor, TapGestureRecognizer tap)
        {
            CachedImage img = new CachedImage();
            img.WidthRequest = 15;
            img.HeightRequest = 15;
            img.Aspect = Aspect.AspectFit;
            img.Source = EmbeddedImage.getImageSource(nameImage);
            img.HorizontalOptions = LayoutOptions.Center;
            img.VerticalOptions = LayoutOptions.Center;
            img.BackgroundColor = string.IsNullOrEmpty(backColor) ? Color.Transparent : Color.FromHex(backColor);
            img.Opacity = 0.8;
            img.GestureRecognizers.Add(tap);
            img.DownsampleToViewSize = true;
            img.Margin = new Thickness(5);
            return img;
        }

        #endregion


    }
}

/*
 * Shows the offer products for a city, with paging and a search bar that offers autocomplete
 * suggestions. OnAppearing fetches the offers and binds them to a new PaginationProducts instance,
 * which renders into main_Content and main_NumberPage; when there are no offers, an empty view is
 * shown instead. The sort, page-change and share events of the pagination set InOtherPage, so the
 * next appearance keeps the current list instead of reloading it. Typing starts a BackgroundWorker
 * lookup that fills the suggestion list on the main thread. Submitting a search pushes a
 * ProductsPage with the results onto the enclosing navigation page.
 */
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.View.Pagination;
using ECommerce.View.Products;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Offers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersPage : XNativeBasePageView
    {
        public SelectedPage selectedPage;
        List<ProductVM> products;
        PaginationProducts pagination;
        /// <summary>
        /// Cleared at the end of every OnAppearing, so only the appearance right after a pagination
        /// event skips the reload.
        /// </summary>
        bool InOtherPage = false;
        public bool IsBarVisible;
        public bool IsRefreshing;
        /// <summary>
        /// Raised on every keystroke and lowered only when a new lookup starts; while it is up, the
        /// worker drops its suggestions.
        /// </summary>
        private bool isCancelSearch;
        /// <summary>
        /// Set when a suggestion is picked, so the TextChanged raised by writing it into the box
        /// starts no lookup; that handler then resets it.
        /// </summary>
        private bool isSelected;
        private BackgroundWorker workerSearch;
        public delegate void SelectedPage();
        ObservableCollection<string> itemsSearch;

        public OffersPage(string cityName,string image,string icon)
        {
            InitializeComponent();
            this.Title = cityName;
            this.Icon = icon;
            ImageCity.Source = image;
            itemsSearch = new ObservableCollection<string>();
            // Because the list is bound to this collection, clearing and adding items in the
            // worker callback update the list directly.
            list_ViewAutoComplete.ItemsSource = this.itemsSearch;

            this.workerSearch = new BackgroundWorker();
            this.workerSearch.DoWork += workerSearch_DoWork;
            // Lets txt_search_TextChanged call CancelAsync on a running lookup.
            this.workerSearch.WorkerSupportsCancellation = true;
        }

        protected async override void OnAppearing()
        {
            // IsRefreshing stops a second load from starting while one is awaiting. The refresh
            // button re-enters this method, so it can overlap a running load; only the load shows
            // and hides the loading dialog.
            if (!InOtherPage && !IsRefreshing)
            {
                Function.showLoading(true,"pleaseWait",true);
                IsRefreshing = true;
                base.OnAppearing();
                // The navigation page three parents up is the one that searchProduct also pushes
                // results onto; a fresh pagination object, with fresh handlers, is built on each
                // load.
                pagination = new PaginationProducts(this.Parent.Parent.Parent as NavigationPage, 1);
                pagination.SortedEvent += SortTapped;
                pagination.ChangePageEvent += changepage;
                pagination.SharedTappedEvent += sharedTapped;
                await loadOffers();
                IsRefreshing = false;
                Function.showLoading(false,"",true);
            }
            InOtherPage = false;
        }

        private void sharedTapped(ProductVM product)
        {            
            InOtherPage = true;
        }

        private void changepage(object sender,string action)
        {
            // Scrolls back to the top after a page change; the scroll is not awaited.
            scroll_Content.ScrollToAsync(0, 0, true);
            InOtherPage = true;
        }

        private void SortTapped()
        {
            InOtherPage = true;
        }

        private void selectedPageEvent()
        {
        }

        private void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            // A refresh always reloads, even right after a pagination action.
            InOtherPage = false;
            this.OnAppearing();
        }

        private void search_Clicked(object sender, EventArgs e)
        {
            IsBarVisible = !IsBarVisible;
            content_SearhBar.IsVisible = IsBarVisible;
        }

        private async void btn_Buscar_Clicked(object sender, EventArgs e)
        {
            await searchProduct();
        }

        private async void txt_search_Completed(object sender, EventArgs e)
        {
            await searchProduct();
        }

        private async Task searchProduct()
        {
            list_ViewAutoComplete.IsVisible = false;
            Function.showLoading(true,"pleaseWait",true);
            // Fetches page 1 of the results; nothing is pushed when the result is null or empty,
            // but the loading dialog is hidden either way.
            List<ProductVM> search = await ProductsApi.searchProducts(txt_search.Text,1);
            var nav = this.Parent.Parent.Parent as NavigationPage;
            if(search != null && search.Count > 0)
            {
                await nav.PushAsync(new ProductsPage(search) { Nav = nav,Title = AppResources.Extensions.Resources.GetString("searchResult")});
            }
            Function.showLoading(false,"",true);
        }

        private void btn_ClearSearch_Clicked(object sender, EventArgs e)
        {
            this.txt_search.Text = string.Empty;
        }

        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that is only whitespace counts as empty and hides the clear button.
            if (!string.IsNullOrEmpty(txt_search.Text?.Trim()))
                btn_ClearSearch.IsVisible = true;
            else
                btn_ClearSearch.IsVisible = false;

            if (!isSelected)
            {
                isCancelSearch = true;
                if (this.workerSearch.IsBusy)
                {
                    this.workerSearch.CancelAsync();
                }
                // A lookup starts only for text longer than two characters and an idle worker, so
                // "ab" hides the list and "abc" starts a lookup; if the worker is busy, the list
                // is hidden too.
                if (txt_search.Text?.Length > 2 && !workerSearch.IsBusy)
                {
                    isCancelSearch = false;
                    this.workerSearch.RunWorkerAsync();
                }
                else
                {
                    list_ViewAutoComplete.IsVisible = false;
                }
            }
            isSelected = false;
        }

        private void list_ViewAutoComplete_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            isSelected = true;
            // Writing the text raises TextChanged while isSelected is still true, so no new lookup
            // starts.
            txt_search.Text = e.SelectedItem as string;
            list_ViewAutoComplete.IsVisible = false;
        }

        private async void workerSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!isCancelSearch)
            {
                // The text is captured before the await so that the callback can tell whether it
                // is still current.
                var text = txt_search.Text;
                var AutoComplete = await ProductsApi.AutoComplete(text, 1);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Checked again because the text may have changed while the request was
                    // awaited. In that case the result is stale.
                    // The text is compared too: a newer lookup lowers the flag again, and an older
                    // answer that comes after it is stale.
                    if (!isCancelSearch && text == txt_search.Text)
                    {
                        this.itemsSearch.Clear();
                        AutoComplete.ForEach(x => this.itemsSearch.Add(x));
                        // The list is sized to fit all suggestions, for example 4 items at a
                        // RowHeight of 40 give 160.
                        this.list_ViewAutoComplete.HeightRequest = (this.list_ViewAutoComplete.ItemsSource as ObservableCollection<string>).Count * this.list_ViewAutoComplete.RowHeight;
                        this.list_ViewAutoComplete.IsVisible = true;

                    }
                });
            }
            else
            {
                // Hides the list when the search was already cancelled as this run started.
                Device.BeginInvokeOnMainThread(() => this.list_ViewAutoComplete.IsVisible = false);
            }
        }

        async Task loadOffers()
        {
            products = await Renberen.Api.ProductsApi.offerProducts();            
            if (products != null && products.Count > 0)
            {
                // Removes any earlier empty view before the products are shown.
                this.sl_Empty.Children.Clear();
                sl_ContentProducts.IsVisible = true;
                sl_Empty.IsVisible = false;
                await pagination.Bind(products, main_Content, main_NumberPage);
            }
            else
            {
                sl_ContentProducts.IsVisible = false;
                sl_Empty.IsVisible = true;
                // Fills sl_Empty with the empty view; the next load that finds products clears it
                // again.
                GeneralViews.Empty(sl_Empty);
            }
        }
    }
}

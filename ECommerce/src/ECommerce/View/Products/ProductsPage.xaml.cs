using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ECommerce.View.ShoppingCart;
using System.Threading.Tasks;
using Renberen;
using Renberen.Api;
using ECommerce.CustomControl.XTabbedPage;
using ECommerce.View.ProductCombos;
using ECommerce.View.ProductComments;
using ECommerce.View.Pagination;
using Renberen.Entidades;
using ECommerce.Variants;
using Plugin.Share.Abstractions;
using Plugin.Share;
using FFImageLoading.Forms;
using AppResources;
using ECommerce.Model;

namespace ECommerce.View.Products
{
    public partial class ProductsPage : ContentPage
    {
        /// <summary>
        /// A new instance is built on every reload in OnAppearing, so its event handlers are
        /// attached again each time.
        /// </summary>
        private PaginationProducts pagination;
        private List<ProductVM> listProducts;
        private bool inModal = false;
        /// <summary>
        /// This is handed to PaginationProducts. It stays null when the single-argument constructor
        /// is used.
        /// </summary>
        public NavigationPage Nav { get; set; }

        /// <summary>
        /// This mirrors content_SearhBar.IsVisible so the search button can toggle it. It starts
        /// from the value set in XAML.
        /// </summary>
        bool IsBarVisible;
        bool isCancelSearch;
        bool isSelected;

        BackgroundWorker workerSearch;

        ObservableCollection<string> itemsSearch;

        /// <summary>
        /// Constructor de la pagina
        /// </summary>
        public ProductsPage(List<ProductVM> listProducts)
        {
            InitializeComponent();

            this.listProducts = listProducts;

            // This takes its starting value from the markup, so the first tap of the search button
            // flips it from there.
            IsBarVisible = content_SearhBar.IsVisible;
            itemsSearch = new ObservableCollection<string>();

            list_ViewAutoComplete.ItemsSource = itemsSearch;

            workerSearch = new BackgroundWorker();
            workerSearch.DoWork += workerSearch_DoWork;
            // CancelAsync throws InvalidOperationException unless this is true. TextChanged calls
            // it whenever the worker is busy.
            workerSearch.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Constructor de la pagina
        /// </summary>
        public ProductsPage(List<ProductVM> listProducts, NavigationPage nav) : this(listProducts)
        {
            Nav = nav;
        }

        /// <summary>
        /// Carga el contenido del Body de la pagina
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The list is rebuilt only while inModal is false. Sort, share or variants set it true
            // and only a search clears it, so later appearances keep the current page.
            if (!inModal)
            {
                pagination = new PaginationProducts(Nav, 1);
                pagination.VariantsTappedEvent += VariantsTapped;
                pagination.SortedEvent += SortTapped;
                pagination.ChangePageEvent += changepage;
                pagination.SharedTappedEvent += sharedTapped;
                pagination.AddToCartEvent += addToCartEvent;
                pagination.WishListTappedEvent += wishListTapped;


                // An empty or null list shows the empty notice instead of the pager.
                if (listProducts != null && listProducts.Count > 0)
                {
                    //Dibujar los productos
                    sl_Empty.Children.Clear();
                    sl_ContentProducts.IsVisible = true;
                    sl_Empty.IsVisible = false;
                    await pagination.Bind(listProducts, main_Content, main_NumberPage, null, PaginationType.Type.LIST);
                }
                else
                {
                    sl_ContentProducts.IsVisible = false;
                    sl_Empty.IsVisible = true;
                    GeneralViews.Empty(sl_Empty);
                }
            }
        }

        /// <summary>
        /// Ejecuta accion para buscar el producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_Buscar_Clicked(object sender, EventArgs e)
        {
            await searchProduct();
        }

        /// <summary>
        /// Ejecuta accion para buscar el producto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void txt_search_Completed(object sender, EventArgs e)
        {
            await searchProduct();
        }

        /// <summary>
        /// ejecuta busqueda segun el texto
        /// </summary>
        /// <returns></returns>
        private async Task searchProduct()
        {
            list_ViewAutoComplete.IsVisible = false;
            Function.showLoading(true, "pleaseWait", true);

            // With no results the previous listProducts stays, so the screen keeps its old
            // products and never shows the empty notice from a search.
            var products = await ProductsApi.searchProducts(txt_search.Text);

            if (products != null && products.Count > 0)
            {
                listProducts = products;
                // This is called directly to redraw with the search results, past the inModal
                // guard.
                inModal = false;
                OnAppearing();
            }

            Function.showLoading(false);
        }

        /// <summary>
        /// Mostrar la barra de busqueda para buscar los productos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void search_Clicked(object sender, EventArgs e)
        {
            IsBarVisible = !IsBarVisible;
            content_SearhBar.IsVisible = IsBarVisible;
        }

        /// <summary>
        /// Marca la pagina en modal para no recargar los productos
        /// </summary>
        private void SortTapped()
        {
            inModal = true;
        }

        /// <summary>
        /// Navega a la pantalla de carrito de compras
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iconCart_Clicked(object sender, EventArgs e)
        {
            // Parent must be a NavigationPage. Otherwise the push below throws
            // NullReferenceException.
            var cart = new ShoppingCartPage(AppResources.Extensions.Resources.GetString("cart"), "", "shoppingcart.png", Parent as NavigationPage);
            BottomBarPageExtensions.SetTabColor(new XNavigationPage(cart)
            {
                BarTextColor = Color.FromHex("#f4f4f4"),
                BarBackgroundColor = Color.FromHex("#007fc4"),

            }, Color.FromHex("#007fc4"));
            (Parent as NavigationPage).PushAsync(cart);
        }

        /// <summary>
        /// Cambia de paginacion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="action"></param>
        private async void changepage(object sender, string action)
        {
            // This scrolls back to the top after each page change so the new page starts at its
            // first item.
            await scroll_Content.ScrollToAsync(0, 0, true);
        }

        /// <summary>
        /// Evento para agregar al carrito de compra
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="parent"></param>
        /// <param name="item"></param>
        private async void addToCartEvent(object sender, object parent, ItemCart item)
        {
            // A zero or negative quantity is refused before any cart call.
            if (item.Quantity <= 0)
            {
                await DisplayAlert(AppResources.Extensions.Resources.GetString("warning"), AppResources.Extensions.Resources.GetString("zeroQuantity"), "Ok");
                return;
            }

            var response = await Cart.inserCart(item);

            (parent as StackLayout).Children.Clear();
            (parent as StackLayout).Children.Add(sender as Button);

            // Item2 is shown whether or not the insert succeeded.
            await DisplayAlert("", response.Item2, "OK");
        }

        /// <summary>
        /// Marca la pagina en modal para no recargar los productos
        /// </summary>
        private void sharedTapped(ProductVM product)
        {
            this.inModal = true;
        }

        /// <summary>
        /// Evento cuando el item se le da clic agregar un favorito
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="content"></param>
        /// <param name="product"></param>
        private async void wishListTapped(object sender, object content, ProductVM product)
        {
            var image = sender as CachedImage;
            var sl_content = content as StackLayout;

            // A null product leaves the container untouched.
            if (product != null)
            {
                var response = await Renberen.Api.WishList.InsertWish(product.ProductCode);

                // The message is shown only on success, but the container is reset either way.
                if (response.Item1)
                    await DisplayAlert("", response.Item2, "OK");

                sl_content.Children.Clear();
                sl_content.Children.Add(image);
            }
        }

        /// <summary>
        /// Evento cuando el item se le da clic de variantes
        /// </summary>
        /// <param name="productsCustomFieldsVariantVM"></param>
        /// <param name="content"></param>
        private void VariantsTapped(List<ProductCustomFieldsVariantVM> productsCustomFieldsVariantVM, StackLayout content)
        {
            // This is set even when the list is empty and no page opens.
            inModal = true;
            if (productsCustomFieldsVariantVM != null && productsCustomFieldsVariantVM.Count > 0)
            {
                var VariantsPage = new VariantsPage(productsCustomFieldsVariantVM);
                // The lambda captures content so the chosen variant updates the card that was
                // tapped.
                VariantsPage.variantSelectedEvent += arg => variant_Selected(arg, content);
                Navigation.PushModalAsync(VariantsPage);
            }
        }

        /// <summary>
        /// El evento cuando seleccionamos una de las variantes para mostrar la imagen
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="content"></param>
        private void variant_Selected(ProductCustomFieldsVariantVM arg, StackLayout content)
        {
            if (arg != null)
            {
                pagination.Variant_Selected(arg, content);
            }
        }

        //Metodo de busqueda
        private void btn_ClearSearch_Clicked(object sender, EventArgs e)
        {
            txt_search.Text = String.Empty;
        }

        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txt_search.Text?.Trim()))
            {
                btn_ClearSearch.IsVisible = true;
            }
            else
            {
                btn_ClearSearch.IsVisible = false;
            }

            // isSelected is true only for the change made by picking a suggestion, so that change
            // does not start a new lookup. It is cleared after every change.
            if (!isSelected)
            {
                // Each typed change marks results from a lookup still in flight to be dropped.
                // Only a newly started lookup clears the mark.
                isCancelSearch = true;
                if (workerSearch.IsBusy)
                {
                    workerSearch.CancelAsync();
                }

                // At least three characters are needed: "ab" hides the list, "abc" starts a
                // lookup. Null text compares false and hides the list.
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

        private void list_ViewAutoComplete_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            isSelected = true;
            txt_search.Text = e.SelectedItem as string;
            list_ViewAutoComplete.IsVisible = false;
        }

        /// <summary>
        /// Ejecuta accion en backgound para poder buscar los campos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void workerSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!isCancelSearch)
            {
                var text = txt_search.Text;
                var AutoComplete = await Renberen.Api.ProductsApi.AutoComplete(text);

                Device.BeginInvokeOnMainThread(() =>
                {

                    // The flag is checked again after the await because typing may have happened
                    // meanwhile.
                    // The text is compared too: a newer lookup lowers the flag again, and an older
                    // answer that comes after it is stale.
                    if (!isCancelSearch && text == txt_search.Text)
                    {
                        itemsSearch.Clear();
                        AutoComplete.ForEach(x =>
                        {
                            itemsSearch.Add(x);
                        });


                        // The list grows to fit its rows, e.g. 4 suggestions × RowHeight 40 = 160.
                        list_ViewAutoComplete.HeightRequest = (list_ViewAutoComplete.ItemsSource as ObservableCollection<string>).Count * list_ViewAutoComplete.RowHeight;
                        list_ViewAutoComplete.IsVisible = true;
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => list_ViewAutoComplete.IsVisible = false);
            }
        }
    }
}

using ECommerce.View.Pagination;
using Renberen;
using Renberen.Api;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.GiftCard
{
    public partial class GiftCardPage : ContentPage
    {
        public SelectedPage selectedPage;
        PaginationGiftCard paginationGiftCard;
        /// <summary>
        /// While this is true, OnAppearing and refresh skip loading, so appearing again after a
        /// pager action does not rebuild the list. Reset on every appearance, so only that one
        /// appearance is skipped.
        /// </summary>
        bool inModal;
        List<GiftCardVM> listGiftCard;
        public GiftCardPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Constructor de la vista
        /// </summary>
        /// <param name="cityName">Nombre de la ciudad</param>
        /// <param name="image">Imagen de la ciudad</param>
        /// <param name="icon">Icono de la ciudad</param>
        public GiftCardPage(string cityName, string image, string icon)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            ImageCity.Source = image;
            selectedPage = selectedPageEvent;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (!inModal)
            {
                await loadGiftCardItems();
            }
            inModal = false;
        }
        private void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            if (!inModal)
            {
                // Refresh reuses OnAppearing so both paths share the same guard.
                OnAppearing();
            }
        }
        private void selectedPageEvent()
        {
        }
        /// <summary>
        /// Evento al que llama el componente de paginacion al terminar
        /// </summary>
        private void SortTapped()
        {
            inModal = true;
        }
        /// <summary>
        /// Evento cuando se realiza un cambio de pagina
        /// </summary>
        private void changepage(object sender, string action)
        {
            // After a page change the view returns to the top.
            scroll_Content.ScrollToAsync(0, 0, true);
        }
        /// <summary>
        /// Evento cuando se realiza un clic en el boton de compartir
        /// </summary>
        /// <param name="product">Producto a compartir</param>
        private void sharedTapped(GiftCardVM product)
        {
            inModal = true;
        }
        /// <summary>
        /// Evento cuando se realiza un clic en el boton de ver mas
        /// </summary>
        private void viewMoreTapped(object sender)
        {
            inModal = true;
        }
        /// <summary>
        /// Carga las tarjetas de regalo al paginador
        /// </summary>
        private async Task loadGiftCardItems()
        {
            if (!inModal)
            {
                inModal = true;
                try
                {
                    listGiftCard = await Renberen.Api.GiftCard.getGiftCards();
                    // A null or empty result shows the empty notice instead of the pager.
                    if (listGiftCard != null && listGiftCard.Count > 0)
                    {
                        // This assumes the page sits three parents below a NavigationPage; otherwise
                        // the pager gets null.
                        var parent = Parent.Parent.Parent as NavigationPage;
                        // A new pager is built on every load, starting at page 1, with handlers
                        // attached to that instance.
                        paginationGiftCard = new PaginationGiftCard(parent, 1);
                        paginationGiftCard.SortedEvent += SortTapped;
                        paginationGiftCard.ChangePageEvent += changepage;
                        paginationGiftCard.SharedTappedEvent += sharedTapped;
                        paginationGiftCard.ViewMoreEvent += viewMoreTapped;
                        // This clears any empty notice left from an earlier empty load.
                        sl_Empty.Children.Clear();
                        sl_ContentProducts.IsVisible = true;
                        sl_Empty.IsVisible = false;
                        await paginationGiftCard.Bind(listGiftCard, main_Content, main_NumberPage);
                    }
                    else
                    {
                        sl_ContentProducts.IsVisible = false;
                        sl_Empty.IsVisible = true;
                        GeneralViews.Empty(sl_Empty);
                    }
                }
                catch (Exception)
                {
                    Function.showError("errorProcess");
                }
                // Reached whether the load finished or failed, so later loads run again.
                inModal = false;
            }
        }
        public delegate void SelectedPage();
    }
}

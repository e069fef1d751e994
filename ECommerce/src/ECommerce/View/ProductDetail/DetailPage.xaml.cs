/*
 * Shows one product's details. The constructor sets the title, icon and header image and stores
 * the product code. OnAppearing uses that code to fetch the product from the API and fill the
 * weight, price and dimension labels, with a loading overlay shown meanwhile. The refresh icon
 * runs the same load again, and the cart icon opens the shopping cart page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Renberen;
using Renberen.Entidades;
using Plugin.GoogleAnalytics.Abstractions;

namespace ECommerce.View.ProductDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPage : ContentPage
    {
        /// <summary>
        /// Set while a load is running. A second OnAppearing call, such as a refresh click during
        /// the await, then does nothing instead of starting a parallel fetch.
        /// </summary>
        private bool isRefreshing = false;
        ProductVM product = new ProductVM();
        string productCode;
        public SelectedPage selectedPage;

        public delegate void SelectedPage();

        public DetailPage(string cityName, string image, string icon, string _productCode)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            ImageCity.Source = image;
            productCode = _productCode;

            // Binds the public delegate to a handler that currently does nothing.
            selectedPage = new SelectedPage(selectedPageEvent);
        }


        protected override async void OnAppearing()
        {
            if (!isRefreshing)
            {
                isRefreshing = true;
                // Runs only when no load is in progress, so the base call is skipped for
                // overlapping calls.
                base.OnAppearing();
                Function.showLoading(true, "pleaseWait", true);
                try
                {
                    // If the fetch returns null, the labels keep their previous text. If it
                    // throws, the exception is caught below. Either way the overlay is hidden and
                    // the flag is cleared afterwards.
                    product = await Renberen.Api.ProductsApi.getProduct(productCode);
                    if(product != null)
                    {
                        lbl_titleDimensiones.Text = $"{AppResources.Extensions.Resources.GetString("dimensions")} ({product.UnitMeasureSize})";
                        lbl_titleGrossWeight.Text = $"{AppResources.Extensions.Resources.GetString("grossWeight")} ()";
                        lbl_titleNetWeight.Text = $"{AppResources.Extensions.Resources.GetString("netWeight")} ()";
                        lbl_titleGiftWrapPrice.Text = $"{AppResources.Extensions.Resources.GetString("giftWrapPrice")} ()";
                        lbl_GrossWeight.Text = product.GrossWeight.ToString();
                        lbl_NetWeight.Text = product.NetWeight.ToString();
                        lbl_GiftWrapPrice.Text = product.GiftWrapPrice.ToString();
                        lbl_Height.Text = product.Height.ToString();
                        lbl_Length.Text = product.Length.ToString();
                        lbl_Width.Text = product.Width.ToString();
                        lbl_Dimensiones.Text = string.Empty;
                    }
                }
                catch (Exception)
                {
                }
                Function.showLoading(false, "", true);
                isRefreshing = false;
            }
        }

        private void selectedPageEvent()
        {

        }

        private void Icon_refresh_Clicked(object sender, EventArgs e)
        {
            // Calls the load directly. It is ignored if a load is still in progress.
            OnAppearing();
        }

        /// <summary>
        /// Expects a NavigationPage three parents up. The cart page is pushed onto that
        /// NavigationPage and also receives it.
        /// </summary>
        private void IconCart_Clicked(object sender, EventArgs e)
        {
            (Parent.Parent.Parent as NavigationPage).PushAsync(new ShoppingCart.ShoppingCartPage(AppResources.Extensions.Resources.GetString("cart"), "", "shoppingcart.png", Parent.Parent.Parent as NavigationPage));
        }
    }
}

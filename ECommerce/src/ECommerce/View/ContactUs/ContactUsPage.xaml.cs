/*
 * Fills a contact page from the business settings in Renberen.Entidades.AppSettings: logo, name,
 * address, a list of phones and a map pin. The constructor builds the named XAML controls first
 * and then fills them. Buttons inside each phone row read the Phone bound to that row and open
 * mail, Facebook, Instagram or WhatsApp through Renberen.Function.OpenApp. The phone list's height
 * is set each time the page appears.
 */
using ECommerce.Model;
using ECommerce.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ECommerce.View.ContactUs
{
    public partial class ContactUsPage : ContentPage
    {
        public ContactUsPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because initialize writes to controls such as
            // img_Business and st_Mobile that it creates.
            initialize();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Gives each phone row 60 units plus 10 spare, so three phones give 3 * 60 + 10 = 190.
            st_Mobile.HeightRequest = Renberen.Entidades.AppSettings.BusinessPhone.Count * 60 + 10;
        }

        private void st_Mobile_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps a tapped row from staying highlighted and lets the same
            // row fire ItemSelected again.
            st_Mobile.SelectedItem = null;
        }

        private void SendEmail_Clicked(object sender, EventArgs e)
        {
            Renberen.Function.OpenApp("mailto:" + Renberen.Entidades.AppSettings.Business.ContactMailToList);
        }

        private void OpenFacebook_Clicked(object sender, EventArgs e)
        {
            // A button inside a row inherits that row's Phone as its BindingContext; any other
            // context does nothing.
            var s = (sender as Xamarin.Forms.View).BindingContext as Phone;
            if (s != null)
            {
                Renberen.Function.OpenApp(s.Facebook);
            }
        }

        private void OpenInstagram_Clicked(object sender, EventArgs e)
        {
            var s = (sender as Xamarin.Forms.View).BindingContext as Phone;
            if (s != null)
            {
                Renberen.Function.OpenApp(s.Instragram);
            }
        }

        private void SendWhatsapp_Clicked(object sender, EventArgs e)
        {
            var s = (sender as Xamarin.Forms.View).BindingContext as Phone;
            if (s != null)
            {
                // The number is appended as stored, followed by a fixed, already URL-encoded
                // message.
                Renberen.Function.OpenApp("https://api.whatsapp.com/send?phone=" + s.Whatsapp + "&text=%C2%A1Hola!%20Podr%C3%ADa%20brindarme%20m%C3%A1s%20informaci%C3%B3n");
            }
        }

        private void phone_Tapped(object sender, EventArgs e)
        {
            GeneralViews.Animation(sender as Image, 100);

            // The image's BindingContext must be a string that parses as an absolute URI.
            Device.OpenUri(new Uri((sender as Image).BindingContext as string));
        }

        private void initialize()
        {
            if (!string.IsNullOrEmpty(Renberen.Entidades.AppSettings.Business.Logo))
            {
                // A configured logo name is appended to the UrlS3 base; with no name the embedded
                // logo.png is used.
                img_Business.Source = Renberen.Entidades.AppSettings.UrlS3 + Renberen.Entidades.AppSettings.Business.Logo;
            }
            else
            {
                img_Business.Source = EmbeddedImage.getImageSource("logo.png");
            }

            lbl_BusinessName.Text = Renberen.Entidades.AppSettings.Business.BusinessName;
            lbl_Direction.Text = string.Format("Dir.: {0}", Renberen.Entidades.AppSettings.Business.BusinessAddress);
            st_Mobile.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<Phone>(Renberen.Entidades.AppSettings.BusinessPhone);
            ShowMap();
        }

        private void ShowMap()
        {
            try
            {
                // The center and pin use fixed coordinates with a 300 m radius, not the business
                // address. Any map exception is swallowed so the page still loads.
                MapSpan location = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(12.127842, -86.264965), Xamarin.Forms.Maps.Distance.FromMeters(300));

                map_Business.MoveToRegion(location);
                map_Business.Pins.Add(new Pin
                {
                    Address = Renberen.Entidades.AppSettings.Business.BusinessAddress,
                    Label = Renberen.Entidades.AppSettings.Business.BusinessName,
                    Position = new Xamarin.Forms.Maps.Position(12.127842, -86.264965),
                    Type = PinType.Place
                });

            }
            catch (Exception)
            { }
        }
    }
}

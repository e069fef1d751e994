using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.View.Gallery
{
    /// <summary>
    /// Full-screen viewer of a set of images, shown modally: swiping moves between them and the
    /// close button pops the modal.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPage : ContentPage
    {
        /// <summary>
        /// Opens on the image at position.
        /// </summary>
        public GalleryPage(List<ImageSource> images, int position)
        {
            InitializeComponent();
            carousel_Images.IndicatorView = indicator_Images;
            carousel_Images.ItemsSource = images;
            carousel_Images.Position = position;
        }

        /// <summary>
        /// The product pages pass their NavigationPage too; the gallery is modal and does not
        /// need it.
        /// </summary>
        public GalleryPage(List<ImageSource> images, NavigationPage nav, int position) : this(images, position)
        {
        }

        private async void btn_Close_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

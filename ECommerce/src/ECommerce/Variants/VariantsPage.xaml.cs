/*
 * Shows a modal list of product variants that the user can filter by search text, and hands the
 * chosen variant to subscribers before closing. The constructor stores the full list and calls
 * getVariants. getVariants rebuilds a filtered copy and binds it again each time the search text
 * changes. Each row is built in code from an image bound to ResourceLink and a label bound to
 * CustomValue. Tapping a row's image opens it in a gallery, and selecting a row raises
 * variantSelectedEvent and pops the modal.
 */
using System.Collections.Generic;
using System.Linq;
using ECommerce.Extensions;
using Renberen.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.Variants
{
    public partial class VariantsPage : ContentPage
    {
        /// <summary>
        /// Full, unfiltered list that every search filters from; it stays null when the constructor
        /// gets null.
        /// </summary>
        private List<ProductCustomFieldsVariantVM> listVariants;
        public delegate void variantSelected(ProductCustomFieldsVariantVM arg);
        /// <summary>
        /// Receives SelectedItem cast to the view model, so subscribers can get null if the item is
        /// of another type.
        /// </summary>
        public event variantSelected variantSelectedEvent;

        /// <summary>
        /// The filtered list currently shown; each search replaces it.
        /// </summary>
        List<ProductCustomFieldsVariantVM> variant = new List<ProductCustomFieldsVariantVM>();

        public VariantsPage(List<ProductCustomFieldsVariantVM> listVariants)
        {
            InitializeComponent();
            // With a null list nothing is bound, so the list view starts empty.
            if (listVariants != null)
            {
                this.listVariants = listVariants;
                getVariants();
            }
        }

        /// <summary>
        /// The default empty text matches every variant, because any string contains "". For
        /// example, "re" matches both "Red" and "GREEN".
        /// </summary>
        void getVariants(string value = "")
        {
            try
            {

                if (variant != null)
                {
                    variant.Clear();
                }

                // The copy is what gets bound, so later clears leave listVariants intact.
                // It holds the variants whose value contains the searched text, ignoring case.
                variant = listVariants.Where(x => x.CustomValue.ToLower().Contains(value.ToLower())).ToList();

                // The template is assigned again on every search, not only once.
                lv_Variants.ItemTemplate = new DataTemplate(itemTemplate);

                lv_Variants.ItemsSource = variant;
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// The DataTemplate calls this to create a new cell for each row.
        /// </summary>
        object itemTemplate()
        {
            var gridLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(3),
            };

            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(ProductCustomFieldsVariantVM.CustomValue));
            label.Margin = new Thickness(15, 5);
            label.FontAttributes = FontAttributes.Bold;
            label.TextColor = Color.FromHex("#646464");
            label.VerticalOptions = LayoutOptions.Center;

            var image = new FFImageLoading.Forms.CachedImage();
            // The handler turns the bound link into a full URL, or the fallback image when there
            // is no link.
            image.BindingContextChanged += image_BindingContextChanged;
            image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(ProductCustomFieldsVariantVM.ResourceLink));
            image.VerticalOptions = LayoutOptions.Center;
            // Shown while the remote image is still loading.
            image.LoadingPlaceholder = "picture.png";
            image.WidthRequest = 80;
            image.HeightRequest = 80;

            var viewImageTap = new TapGestureRecognizer();
            viewImageTap.Tapped += viewImage_Tapped;
            image.GestureRecognizers.Add(viewImageTap);

            gridLayout.Children.Add(image);
            gridLayout.Children.Add(label);

            return new ViewCell { View = gridLayout };
        }

        void viewImage_Tapped(object sender, System.EventArgs e)
        {
            // The gallery gets a one-image list holding the tapped image's current Source,
            // starting at index 0.
            Navigation.PushModalAsync(new ECommerce.View.Gallery.GalleryPage(new List<ImageSource> { (sender as FFImageLoading.Forms.CachedImage).Source }, 0));
        }
        void image_BindingContextChanged(object sender, System.EventArgs e)
        {
            FFImageLoading.Forms.CachedImage img = sender as FFImageLoading.Forms.CachedImage;
            var bind = img.BindingContext as ProductCustomFieldsVariantVM;
            // An empty link shows the embedded noimage.png. Otherwise the link is taken as
            // relative to UrlS3, so "a.jpg" becomes UrlS3 followed by "a.jpg".
            // A row the search filters out is unbound (null context) and gets noimage.png too.
            if (!string.IsNullOrEmpty(bind?.ResourceLink))
            {
                img.Source = AppSettings.UrlS3 + bind.ResourceLink;
            }
            else
                img.Source = EmbeddedImage.getImageSource("noimage.png");
        }
        /// <summary>
        /// Subscribers are notified before the modal closes.
        /// </summary>
        void lv_Variants_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var items = e.SelectedItem as ProductCustomFieldsVariantVM;
            variantSelectedEvent?.Invoke(items);
            Navigation.PopModalAsync();
        }
        /// <summary>
        /// A missing or bad hex color, or a null context (bind.Color throws), falls through to the
        /// catch and leaves the box transparent.
        /// </summary>
        void box_BindingContextChanged(object sender, System.EventArgs e)
        {
            BoxView img = sender as BoxView;
            var bind = img.BindingContext as ProductCustomFieldsVariantVM;
            try
            {
                if (!string.IsNullOrEmpty(bind.Color))
                {
                    img.BackgroundColor = Color.FromHex(bind.Color);
                }
                else
                {
                    img.BackgroundColor = Color.Transparent;
                }
            }
            catch (System.Exception)
            {

                img.BackgroundColor = Color.Transparent;

            }
        }
        void back_Back(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }
        /// <summary>
        /// Filters again on every text change.
        /// </summary>
        void searchBarVariant_TextChanged(object sender, TextChangedEventArgs e)
        {
            getVariants(e.NewTextValue);
        }
    }
}

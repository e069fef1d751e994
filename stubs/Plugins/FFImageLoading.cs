// Stands in for FFImageLoading.Forms (NuGet Xamarin.FFImageLoading.Forms, not served here): CachedImage,
// an Image that also takes the downsampling and loading-placeholder settings the app sets.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        public bool DownsampleUseDipUnits { get; set; }

        public double DownsampleHeight { get; set; }

        public double DownsampleWidth { get; set; }

        public ImageSource LoadingPlaceholder { get; set; }
    }
}

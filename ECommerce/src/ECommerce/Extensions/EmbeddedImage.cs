using Xamarin.Forms;

namespace ECommerce.Extensions
{
    public static class EmbeddedImage
    {
        /// <summary>
        /// An image embedded in this assembly from the Images folder, by file name (e.g. "noimage.png").
        /// </summary>
        public static ImageSource getImageSource(string fileName)
        {
            return ImageSource.FromResource("ECommerce.Images." + fileName, typeof(EmbeddedImage).Assembly);
        }
    }
}

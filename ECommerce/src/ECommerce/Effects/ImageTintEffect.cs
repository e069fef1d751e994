using Xamarin.Forms;

namespace ECommerce.Effects
{
    /// <summary>
    /// Tints an image on the platforms that register the ECommerce.ImageTintEffect effect; elsewhere
    /// it does nothing.
    /// </summary>
    public class ImageTintEffect : RoutingEffect
    {
        public ImageTintEffect() : base("ECommerce.ImageTintEffect")
        {
        }
    }
}

using Xamarin.Forms;

namespace ECommerce.Effects
{
    /// <summary>
    /// Caps a label's font size at MaximumSize on the platforms that register the
    /// ECommerce.LabelSizeFontEffect effect; elsewhere it does nothing.
    /// </summary>
    public class LabelSizeFontEffect : RoutingEffect
    {
        public LabelSizeFontEffect() : base("ECommerce.LabelSizeFontEffect")
        {
        }

        public double MaximumSize { get; set; }
    }
}

using Xamarin.Forms;

namespace ECommerce.CustomControl
{
    public class CustomPicker : Picker
    {
        /// <summary>
        /// Shown while no item is shown.
        /// </summary>
        public string Placeholder { get; set; }

        /// <summary>
        /// The index of the item the field shows; negative shows the placeholder.
        /// </summary>
        public int SelectedPosition { get; set; } = -1;
    }
}

using Xamarin.Forms;

namespace ECommerce.CustomControl
{
    public class CustomLabel : Label
    {
        /// <summary>
        /// Draws a line under the text.
        /// </summary>
        public bool Underline
        {
            get => TextDecorations.HasFlag(TextDecorations.Underline);
            set => TextDecorations = value ? TextDecorations.Underline : TextDecorations.None;
        }
    }
}

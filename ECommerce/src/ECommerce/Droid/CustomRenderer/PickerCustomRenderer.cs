/*
 * Restyles the native Android control behind a CustomPicker when the element is attached. It
 * replaces the background with a flat white drawable, sizes the text from the element's FontSize,
 * and makes the text bold and centered. It then fills in the text from the selected item, the
 * placeholder or a resource string. This class styles the control only in OnElementChanged and
 * does not reapply the styling when properties change later.
 */
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using ECommerce.Droid.CustomRenderer;
using ECommerce.CustomControl;
using Android.Graphics.Drawables;
using static Android.Widget.TextView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomPicker), typeof(PickerCustomRenderer))]
namespace ECommerce.Droid.CustomRenderer
{
    public class PickerCustomRenderer : PickerRenderer
    {
        public PickerCustomRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            var nativeEditText = Control;
            var element = Element as CustomPicker;

            // Styling is skipped when there is no Control or the element is not a CustomPicker.
            if (nativeEditText != null && element != null)
            {
                GradientDrawable gd = new GradientDrawable();
                element.BackgroundColor = Xamarin.Forms.Color.Transparent;

                gd.SetColor(Color.White.ToAndroid());
                gd.SetCornerRadius(0);
                gd.SetStroke(0, Color.Transparent.ToAndroid());

                Control.SetBackgroundColor(Color.Transparent.ToAndroid());
                Control.SetBackground(gd);
                // Dip units keep FontSize device-independent, the same as the Forms value.
                Control.SetTextSize(ComplexUnitType.Dip, (float)element.FontSize);
                Control.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                Control.Gravity = GravityFlags.Center;
                // Example: with Items {"A","B"} and SelectedPosition 1, the control shows "B".
                // With SelectedPosition -1 it shows the placeholder, or the "selectOption"
                // resource string when the placeholder is null or empty.
                if (element.Items.Count > 0 && element.SelectedPosition >= 0)
                {
                    Control.Text = element.Items[element.SelectedPosition];
                }
                else if (string.IsNullOrEmpty(element.Placeholder))
                {
                    Control.Text = AppResources.Extensions.Resources.GetString("selectOption");
                }
                else
                {
                    Control.Text = element.Placeholder;
                }
                // The hint color follows the element's TextColor, so the hint matches the normal
                // text.
                Control.SetHintTextColor(element.TextColor.ToAndroid());
            }
        }
    }
}

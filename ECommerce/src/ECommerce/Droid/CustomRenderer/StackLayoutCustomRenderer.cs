/*
 * Draws a CustomStackLayout's background as a GradientDrawable built from its Color, CornerRadius,
 * Thickness and ColorThickness. drawElement runs when the element is attached and again whenever
 * Color or Thickness changes. A change to CornerRadius or ColorThickness alone does not redraw
 * until one of those two properties changes.
 */
using Android.Content;
using ECommerce.CustomControl;
using ECommerce.Droid.CustomRenderer;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ECommerce.CustomControl.CustomStackLayout), typeof(StackLayoutCustomRenderer))]
namespace ECommerce.Droid.CustomRenderer
{
    public class StackLayoutCustomRenderer : VisualElementRenderer<StackLayout>
    {
        public StackLayoutCustomRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);
            drawElement();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == CustomStackLayout.ColorProperty.PropertyName || e.PropertyName == CustomStackLayout.ThicknessProperty.PropertyName)
            {
                drawElement();
            }
        }

        void drawElement()
        {
            // The cast yields null when the element is not a CustomStackLayout, and then the
            // background is left unchanged.
            var element = Element as CustomStackLayout;

            if (element != null)
            {
                var gd = new Android.Graphics.Drawables.GradientDrawable();

                gd.SetColor(element.Color.ToAndroid());
                gd.SetCornerRadius(element.CornerRadius);
                // A Thickness of 0 draws no visible border.
                gd.SetStroke(element.Thickness, element.ColorThickness.ToAndroid());
                this.SetBackground(gd);
                this.Background = gd;
            }
        }


    }
}

/*
 * Adds four bindable appearance settings to a StackLayout: a fill colour, a border colour, a
 * border width and a corner radius. The class only declares and stores these values as bindable
 * properties and holds no drawing or layout code of its own.
 */
using Xamarin.Forms;

namespace ECommerce.CustomControl
{
    /// <summary>
    /// A stack layout drawn on a filled background with rounded corners and a border.
    /// </summary>
    public class CustomStackLayout : StackLayout
    {
        /// <summary>
        /// All four defaults are neutral: both colours are Transparent, Thickness is 0 and
        /// CornerRadius is 0f.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(CustomStackLayout), Color.Transparent);

        public static readonly BindableProperty ColorThicknessProperty =
            BindableProperty.Create(nameof(ColorThickness), typeof(Color), typeof(CustomStackLayout), Color.Transparent);

        public static readonly BindableProperty ThicknessProperty =
            BindableProperty.Create(nameof(Thickness), typeof(int), typeof(CustomStackLayout), 0);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(CustomStackLayout), 0f);

        /// <summary>
        /// The fill colour.
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// The border colour.
        /// </summary>
        public Color ColorThickness
        {
            get => (Color)GetValue(ColorThicknessProperty);
            set => SetValue(ColorThicknessProperty, value);
        }

        /// <summary>
        /// The border width.
        /// </summary>
        public int Thickness
        {
            get => (int)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        /// <summary>
        /// The bindable property is created with typeof(float) and a 0f default, so a value set
        /// through XAML or a binding must convert to float.
        /// </summary>
        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}

/*
 * Builds a horizontal row of text-glyph stars as Label children and rebuilds the whole row from
 * scratch whenever any of its bindable properties changes. Every property registers the same
 * Redraw callback, which calls Draw, and Draw reads the current ItemCount, Rating, IsReadonly and
 * colours, so the row always follows the latest values. A tap writes Rating, which is TwoWay, so a
 * bound source receives the new value and the change triggers another Draw.
 */
using System;
using Xamarin.Forms;

namespace ECommerce.CustomControl.RatingStars
{
    /// <summary>
    /// A row of ItemCount stars, the first Rating of them filled. Unless IsReadonly, tapping a star
    /// sets Rating to its number. The stars are named star1, star2, and so on.
    /// </summary>
    public class RatingStars : StackLayout
    {
        public static readonly BindableProperty ItemCountProperty =
            BindableProperty.Create(nameof(ItemCount), typeof(int), typeof(RatingStars), 5, propertyChanged: Redraw);

        public static readonly BindableProperty IsReadonlyProperty =
            BindableProperty.Create(nameof(IsReadonly), typeof(bool), typeof(RatingStars), false, propertyChanged: Redraw);

        public static readonly BindableProperty RatedFillProperty =
            BindableProperty.Create(nameof(RatedFill), typeof(Color), typeof(RatingStars), Color.Gold, propertyChanged: Redraw);

        public static readonly BindableProperty UnRatedFillProperty =
            BindableProperty.Create(nameof(UnRatedFill), typeof(Color), typeof(RatingStars), Color.Gray, propertyChanged: Redraw);

        public static readonly BindableProperty RatedStrokeProperty =
            BindableProperty.Create(nameof(RatedStroke), typeof(Color), typeof(RatingStars), Color.Gold, propertyChanged: Redraw);

        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create(nameof(Rating), typeof(float), typeof(RatingStars), 0f, BindingMode.TwoWay, propertyChanged: Redraw);

        /// <summary>
        /// Draw runs once here with the defaults (five stars, Rating 0, none filled), because
        /// Redraw only fires on later changes.
        /// </summary>
        public RatingStars()
        {
            Orientation = StackOrientation.Horizontal;
            Draw();
        }

        public int ItemCount
        {
            get => (int)GetValue(ItemCountProperty);
            set => SetValue(ItemCountProperty, value);
        }

        public bool IsReadonly
        {
            get => (bool)GetValue(IsReadonlyProperty);
            set => SetValue(IsReadonlyProperty, value);
        }

        public Color RatedFill
        {
            get => (Color)GetValue(RatedFillProperty);
            set => SetValue(RatedFillProperty, value);
        }

        public Color UnRatedFill
        {
            get => (Color)GetValue(UnRatedFillProperty);
            set => SetValue(UnRatedFillProperty, value);
        }

        /// <summary>
        /// The outline colour of the filled stars. The text stars drawn here have no separate
        /// outline, so it does not show.
        /// </summary>
        public Color RatedStroke
        {
            get => (Color)GetValue(RatedStrokeProperty);
            set => SetValue(RatedStrokeProperty, value);
        }

        public float Rating
        {
            get => (float)GetValue(RatingProperty);
            set => SetValue(RatingProperty, value);
        }

        /// <summary>
        /// Shared change callback for all six properties; the old and new values are ignored
        /// because Draw rebuilds from the current state.
        /// </summary>
        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((RatingStars)bindable).Draw();
        }

        void Draw()
        {
            Children.Clear();
            // Rating is a float rounded to a whole star count with Math.Round's default to-even
            // rounding: 3.4 gives 3, 3.6 gives 4, 2.5 gives 2 and 3.5 gives 4.
            var filled = (int)Math.Round(Rating);
            // A zero or negative ItemCount leaves the row empty; a Rating above ItemCount fills
            // every star.
            for (int i = 0; i < ItemCount; i++)
            {
                var number = i + 1;
                var star = new Label
                {
                    StyleId = "star" + number,
                    Text = i < filled ? "\u2605" : "\u2606",
                    TextColor = i < filled ? RatedFill : UnRatedFill,
                    FontSize = 24
                };
                if (!IsReadonly)
                {
                    var tap = new TapGestureRecognizer();
                    // number is declared inside the loop, so each lambda captures its own star:
                    // tapping the third star sets Rating to 3 and redraws, while tapping the star
                    // already equal to Rating changes nothing because Redraw fires only when the
                    // value differs.
                    tap.Tapped += (sender, e) => Rating = number;
                    star.GestureRecognizers.Add(tap);
                }
                Children.Add(star);
            }
        }
    }
}

/*
 * Both ends of the range live in float bindable properties that start at 0 and bind two-way. Each
 * property's changed callback raises the matching event, so handlers run whether a value comes
 * from code or from a binding.
 */
using System;
using Xamarin.Forms;

namespace ECommerce.CustomControl
{
    /// <summary>
    /// Picks a range of values, as the price filter does: the lower and upper ends, each raising its
    /// own event when it changes.
    /// </summary>
    public class RangeSlider : Xamarin.Forms.View
    {
        /// <summary>
        /// Two-way, so a value set on the control flows back to the bound source. Handlers get
        /// empty args and read LowerValue themselves.
        /// </summary>
        public static readonly BindableProperty LowerValueProperty =
            BindableProperty.Create(nameof(LowerValue), typeof(float), typeof(RangeSlider), 0f, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable).LowerValueChanged?.Invoke(bindable, EventArgs.Empty));

        /// <summary>
        /// Works like the lower end, for UpperValue and UpperValueChanged.
        /// </summary>
        public static readonly BindableProperty UpperValueProperty =
            BindableProperty.Create(nameof(UpperValue), typeof(float), typeof(RangeSlider), 0f, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable).UpperValueChanged?.Invoke(bindable, EventArgs.Empty));

        public event EventHandler LowerValueChanged;

        public event EventHandler UpperValueChanged;

        /// <summary>
        /// Setting this goes through SetValue, so the property's callback raises LowerValueChanged.
        /// </summary>
        public float LowerValue
        {
            get => (float)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public float UpperValue
        {
            get => (float)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }
    }
}

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ECommerce.Extensions
{
    /// <summary>
    /// XAML markup extension {Translate key}: the localized text of the key.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text.GetResource();
        }
    }
}

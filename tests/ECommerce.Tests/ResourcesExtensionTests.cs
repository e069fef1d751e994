/*
 * Checks that the Resources markup extension returns a key's text in the current language, wraps
 * it with an optional format, and hands null or empty keys back unchanged.
 */
using System.Globalization;
using Xunit;

namespace ECommerce.Tests
{
    // The {Resources key} markup extension that every page's text goes through.
    public class ResourcesExtensionTests
    {
        static object Provide(string culture, string key, string format = null)
        {
            // Both cultures are set on the running thread before each lookup, so the language of
            // every case is fixed here.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(culture);
            return new AppResources.Extensions.Resources { Text = key, Format = format }.ProvideValue(null);
        }

        [Theory]
        [InlineData("en", "Price")]
        [InlineData("es", "Precio")]
        public void KeyGivesTheTextOfTheCurrentLanguage(string culture, string text)
        {
            Assert.Equal(text, Provide(culture, "price"));
            // Format wraps the found text: "[{0}]" with "Precio" gives "[Precio]".
            Assert.Equal("[" + text + "]", Provide(culture, "price", "[{0}]"));
        }

        [Fact]
        public void EmptyKeyIsReturnedAsItIs()
        {
            Assert.Equal("", Provide("es", ""));
            // A null key stays null even with a format.
            Assert.Null(Provide("en", null, "[{0}]"));
        }
    }
}

using System.Net;
using System.Text.RegularExpressions;

namespace ECommerce.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// The localized text of a resource key in the current culture, or null for an unknown key.
        /// </summary>
        public static string GetResource(this string key)
        {
            return AppResources.Extensions.Resources.GetString(key);
        }

        /// <summary>
        /// The plain text of an HTML fragment: tags removed and entities decoded. Null stays null.
        /// </summary>
        public static string HtmlToString(this string html)
        {
            if (html == null)
                return null;
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
        }

        /// <summary>
        /// The part at index when text is split at separator, or an empty string when there is no such
        /// part.
        /// </summary>
        public static string SplitOrEmpty(this string text, char separator, int index)
        {
            var parts = (text ?? string.Empty).Split(separator);
            return index < parts.Length ? parts[index] : string.Empty;
        }
    }
}

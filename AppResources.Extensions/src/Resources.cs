/*
 * XAML markup extension that returns the resource string for the key Text in the current culture,
 * optionally inserted into Format as argument {0}.
 */
using System;
using System.Text;
using Xamarin.Forms.Xaml;
using System.Resources;
using System.Globalization;
using Xamarin.Forms;


namespace AppResources.Extensions
{
  [ContentProperty("Text")]
  public class Resources:IMarkupExtension
  {
    public string Text { get; set; }
    public string Format { get; set; }
  public object ProvideValue (IServiceProvider serviceProvider)
  {
    // Null or empty keys skip the lookup and are returned unchanged.
    if (String.IsNullOrEmpty (Text))
      return Text;

    if (String.IsNullOrEmpty (Format))
      return  GetString(Text);

    return String.Format (Format, GetString(Text));
  }

  public static string GetString(string Text)
  {
      return AppResources.Resources.Resources.ResourceManager.GetString(Text, CultureInfo.CurrentCulture);
  }
}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace ECommerce.Converters
{
    /// <summary>
    /// Gives the colour of a hex string: the converter parameter when there is one, else the value.
    /// </summary>
    public class ColorStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.FromHex((string)(parameter ?? value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

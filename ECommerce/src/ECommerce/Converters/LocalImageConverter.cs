using System;
using System.Globalization;
using ECommerce.Extensions;
using Xamarin.Forms;

namespace ECommerce.Converters
{
    /// <summary>
    /// Gives the embedded image whose file name is the converter parameter.
    /// </summary>
    public class LocalImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EmbeddedImage.getImageSource((string)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

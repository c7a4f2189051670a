/*
 * WPF binding converter that treats the bound string as a relative URI and loads it as a
 * BitmapImage. Converting back from image to path is refused.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace TransferUI.Converts
{
    /// <summary>
    /// Converts a relative image path to a BitmapImage.
    /// </summary>
    public class ImagePathConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws when the bound value is not a string, and a null string makes the
            // Uri constructor throw.
            return new BitmapImage(new Uri((string)value, UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * A WPF value converter that turns a bound path string into a BitmapImage, falling back to a fixed
 * app icon from the application's resources when the path is null or empty.
 */
using System;

using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace TransferUI.Utilities
{
    /// <summary>
    /// 把文件路径转换为图片的路径
    /// </summary>
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws for non-string values, and every path is taken as a relative URI, so
            // an absolute file path fails when the Uri is created.
            string para = (string)value;
            if (string.IsNullOrEmpty(para))
            {
                return new BitmapImage(new Uri(@"/Resources/Image/DeviceManageView/apps.png", UriKind.Relative));
            }
            else
            {
                return new BitmapImage(new Uri((string)value, UriKind.Relative));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

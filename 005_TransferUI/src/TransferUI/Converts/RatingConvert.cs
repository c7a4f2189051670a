/*
 * Turns an integer rating into a horizontal row of 14x14 star images for a WPF binding, or an
 * empty string when there is nothing to show. Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TransferUI.Converts
{
    public class RatingConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The unboxing cast needs the bound value to be a boxed int; any other type throws
                // here.
                int rate = (int)value;
                // Values of 20 or more are treated as a 0–100 scale: 100 gives 5 stars, 60 gives
                // 3. Smaller values are used as the star count directly.
                if (rate >= 20)
                    rate = rate / 20;
                if (rate == 0)
                    return "";

                WrapPanel wrapPanel = new WrapPanel();
                for (int i = 0; i < rate; i++)
                {
                    Image image = new Image();
                    image.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/rating.png"));
                    image.Width = 14;
                    image.Height = 14;
                    wrapPanel.Children.Add(image);
                }
                return wrapPanel;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * WPF binding converters that scale a number by a fixed factor, 50 for width and 60 for height,
 * with ConvertBack dividing by the same factor so a value round-trips. The value is parsed from
 * its ToString text with float.Parse, so text that is not a number under the current culture
 * throws. A null value returns an empty string in both directions.
 */
using System;
using System.Windows.Data;

namespace ralviTo.Classes
{
    /// <summary>
    /// 宽度转换
    /// </summary>
    public class WidthConverter: IValueConverter
    {
        public object Convert(object value,Type targetType, 
          object parameter, System.Globalization.CultureInfo culture)
            {
                //将值从当前的接收类型转换为目标类型。
                if (value != null)
                {
                    // E.g. a bound value of 2 becomes 100; ConvertBack maps 100 back to 2.
                    return float.Parse(value.ToString()) * 50;
                }
                return string.Empty;
            }

        public object ConvertBack(object value, Type targetType, 
          object parameter, System.Globalization.CultureInfo culture)  
          {
              if (value != null)
              {
                  //将值从目标类型转换为当前的接收类型。 
                  return float.Parse( value.ToString()) / 50;
              }
              return string.Empty;
          }
     }

    /// <summary>
    /// 高度转换
    /// </summary>
    public class HeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            //将值从当前的接收类型转换为目标类型。
            if (value != null)
            {
                // E.g. a bound value of 2 becomes 120; ConvertBack maps 120 back to 2.
                return float.Parse(value.ToString()) * 60;
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                //将值从目标类型转换为当前的接收类型。 
                return float.Parse(value.ToString()) / 60;
            }
            return string.Empty;
        }
    }
}

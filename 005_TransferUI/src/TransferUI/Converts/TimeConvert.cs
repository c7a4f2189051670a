/*
 * Turns a bound duration value into display text for WPF bindings by passing the value and the
 * binding's converter parameter to ToolsHelperView.GetTimeLength. A null value is passed straight
 * back unchanged, and converting back from text is refused with NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Media.Animation;
using ToolsHelper;
using ToolsHelper.SysLog;
using TransferUI.ViewModel;
using TransferUI.Utilities;

namespace TransferUI.Converts
{
    public class TimeConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return ToolsHelperView.GetTimeLength(value, parameter);
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

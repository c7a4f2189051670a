/*
 * Formats a numeric size for display in a WPF binding: a uint, long or int value is passed to
 * ToolsHelperView.GetFileSizeString, with the number of decimal places read from the
 * ConverterParameter. A null value is returned as is, any other type becomes an empty string, and
 * converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TransferUI.Utilities;

namespace TransferUI.Converts
{
    public class CapacityConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The parameter is required here: a null one throws on ToString, and non-numeric
                // text makes int.Parse throw FormatException.
                int floatBitLen = int.Parse(parameter.ToString());
                string size = "";
                if (value is uint)
                {
                    uint tempCapacity = 0;
                    if (value.ToString() != "0")
                    {
                        tempCapacity = (uint)value;
                    }
                    size = ToolsHelperView.GetFileSizeString(tempCapacity, floatBitLen, true);
                }
                if (value is long)
                {
                    long tempCapacity = (long)value;
                    size = ToolsHelperView.GetFileSizeString(tempCapacity, floatBitLen, true);
                }
                if (value is int)
                {
                    size = ToolsHelperView.GetFileSizeString((int)value, floatBitLen, true);
                }
                return size;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

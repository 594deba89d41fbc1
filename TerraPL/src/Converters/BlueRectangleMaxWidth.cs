/*
 * Converts a bound double width into a width limit for one-way bindings; ConvertBack is
 * unsupported.
 */
using System;
using System.Windows.Data;

namespace TerraPL.Converters
{
    class BlueRectangleMaxWidth : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inputs below 168 shrink by 32, so 100 gives 68, while 168 or more gives 152.
            if (((double)value - 16) < 152)
            {
                return ((double)value - 32);
            }
            else
            {
                return (152);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

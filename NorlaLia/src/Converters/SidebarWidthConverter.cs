/*
 * Binding converter giving the sidebar width from a boolean: 298 when true, 316 when false.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace NorlaLia.Converters
{
    public class SidebarWidthConverter : IValueConverter
    {
        // from, to, value
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The int is cast so the boxed result is a double.
            return (double)((bool)value ? Constants.SIDE_BAR_WIDTH : Constants.SIDE_BAR_WIDTH + 18);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

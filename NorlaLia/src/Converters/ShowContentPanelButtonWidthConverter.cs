/*
 * Binding converter that turns a boolean into the show-content-panel button width: 8 when true, 26
 * otherwise.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace NorlaLia.Converters
{
    public class ShowContentPanelButtonWidthConverter : IValueConverter
    {
        // from, to, value
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is a boxed int, not a double.
            return (bool)value ? Constants.SHOW_CONTENT_PANEL_WIDTH_SMALL : Constants.SHOW_CONTENT_PANEL_WIDTH_BIG;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

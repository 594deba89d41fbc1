/*
 * Binding converter that maps a boolean to Visible or Collapsed. Passing the string "1" as the
 * parameter inverts the mapping.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace NorlaLia.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        // from, to, value
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a bool.
            bool switchValue = (bool)value;
            bool isInvert = false;

            if (parameter is string)
            {
                // Only the exact string "1" inverts; any other parameter keeps true mapped to
                // Visible.
                isInvert = (string)parameter == "1";
            }


            switchValue = isInvert ? !switchValue : switchValue;

            return switchValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

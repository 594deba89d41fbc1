/*
 * Adds the converter parameter to a bound numeric value for one-way WPF bindings. Both are parsed
 * from their text with the invariant culture, and the sum comes back as a boxed double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TerraPL.Converters
{
    public class DoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter", "Parameter is required");
            }

            double doubleValue;
            // InvariantCulture makes a period the decimal separator whatever the UI culture. For
            // example, a value of 12.5 and a parameter of "-2" yield 10.5.
            if (!double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
            {
                throw new ArgumentException("DoubleValueConverter requires a double type value as input.");
            }

            double parameterDouble;
            if (!double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out parameterDouble))
            {
                throw new ArgumentException("DoubleValueConverter requires a double type parameter as input.");
            }

            return doubleValue + parameterDouble;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

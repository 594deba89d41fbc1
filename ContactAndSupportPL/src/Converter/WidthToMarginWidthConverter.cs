using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace ContactAndSupportPL.Converter
{
    /// <summary>
    /// Shrinks a bound width by the amount given as the converter parameter, for example 800 with
    /// parameter "40" gives 760.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class WidthToMarginWidthConverter : IValueConverter
    {
        #region IValueConverter Members
        // Method that converts width to the margin.Note that this method is called whenever window width is modified.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Assign the window width value to the variable.
            double actualWidth = (double)value;

            // Assign the changed size value to the variable.
            double sizeDifferenceValue = 0;
            // A missing or unparsable parameter leaves the difference at 0, so the width passes
            // through unchanged.
            try
            {
                // Use ToDouble to parse the parameter value to the double value and put it to sizeDifferenceValue variable.If parse fails throws an exception.
                sizeDifferenceValue = System.Convert.ToDouble(parameter as string, culture);
            }
            catch (Exception)
            {
            }
            // A width not larger than the difference is returned as is, never zero or negative; 30
            // with parameter "40" stays 30.
            return (actualWidth > sizeDifferenceValue ? actualWidth - sizeDifferenceValue : actualWidth);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Code is not implemented.
            throw new NotImplementedException();
        }
        #endregion
    }
}

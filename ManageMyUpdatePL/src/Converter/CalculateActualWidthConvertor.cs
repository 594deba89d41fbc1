using System;
using System.Windows.Data;

namespace ManageMyUpdatePL.Converter
{
    /// <summary>
    /// Convert given col span value to actual width
    /// </summary>
    /// <remarks>
    /// Since in 11.00 update view, we change grid to column compontent ( ScrollView )
    /// which does not calculate the width of the column accordingly
    /// So we need to recalculate and set the actual width
    /// </remarks>
    public class CalculateActualWidthConvertor : IValueConverter
    {
        /// <summary>
        /// Worked example with a view width of 1000 and a column parameter of 0.55: (1000 - 76 -
        /// 36) * 0.55 = 888 * 0.55 = 488.4.
        /// </summary>
        private const double MARGIN = 76;
        // 28 checkbox + 8px margin between each other
        private const double CHECKBOXANDIMAGE = 28 + 8; // 36
        /// <summary>
        /// Convert the given value to actual with which the width value should be
        /// </summary>
        /// <param name="value">The width of the scroll viewer which generates lastupdateview</param>
        /// <param name="targetType">System.Object type</param>
        /// <param name="parameter">The colspan for each column</param>
        /// <param name="culture">Specific culture,form base system</param>
        /// <returns>System.Object</returns>
        /// <remarks>
        /// Colspan exam:
        /// Status column we need to set the actual width = (view width - 76 - 36) * 0.15
        /// Software column we need to set the actual width = (view width - 76 - 36) * 0.55
        /// Update Summary = (view width - 76 - 36) * 0.30
        ///</remarks>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = 0;
            double percentage = 0;

            // A value or parameter that cannot be parsed leaves its variable at 0 instead of
            // throwing. A zero percentage gives 0. A zero width gives a negative result, e.g. (0 -
            // 76 - 36) * 0.15 = -16.8.
            try
            {
                width = (double)System.Convert.ToDouble(value, culture);
                percentage = (double)System.Convert.ToDouble(parameter, culture);
            }
            catch (Exception)
            {
            }

            var actualWidth = (width - MARGIN - CHECKBOXANDIMAGE) * percentage;
            return actualWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The width comes only from the view, so bindings that use this converter must be
            // one-way.
            throw new NotImplementedException();
        }

    }
}

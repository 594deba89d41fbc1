/*
 * Two binding converters to Visibility. The first shows an element whenever the bound value is
 * non-null. The second shows it only for a NavItem that has a parent, collapsing root items, nulls
 * and values of any other type.
 */
using System;
using System.Windows.Data;
using System.Windows;
using MiteVelToolkit;

namespace NorlaLia.Converters
{
    public class ConverterNullToVisibility : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value == null) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class ConverterNullToVisibility2 : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast yields null for non-NavItem values, so they reach the final Collapsed
            // branch instead of throwing.
            NavItem navItem = value as NavItem;
            if (navItem != null)
                return (navItem.Parent == null) ? Visibility.Collapsed : Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

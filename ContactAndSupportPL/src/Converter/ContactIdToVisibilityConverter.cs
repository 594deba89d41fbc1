/*
 * Maps a ContactId to a WPF Visibility for one-way binding: Manual and Register entries are
 * collapsed, and every other id, such as OtherLink, stays visible. ConvertBack is not supported
 * and throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ContactAndSupportAPI;

namespace ContactAndSupportPL.Converter
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class ContactIdToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed ContactId; any other type, or null, makes this cast throw.
            ContactId contactIs = (ContactId)value;

            if ((contactIs == ContactId.Manual) || (contactIs == ContactId.Register))
            {                
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

/*
 * Binding converter that turns a string into a FlowDocument. Text beginning with "<Flow" is parsed
 * as XAML markup; any other text becomes one left-aligned paragraph in Segoe UI at size 12.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;

namespace NorlaLia.Converters
{
    public class StringToFlowDocConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string flowDocMarkup = (string)value;

            // A null value throws here. Leading whitespace before the markup makes it fall through
            // to the plain-text branch.
            if (flowDocMarkup.StartsWith("<Flow"))
            {
                // Malformed markup makes XamlReader.Parse throw, and the exception propagates out
                // of Convert.
                return (FlowDocument)XamlReader.Parse((string)value); //If the Plugin writer uses FlowDocument backing then parse it
            }

            FlowDocument fd = new FlowDocument(new Paragraph(new Run((string)value)) { FontFamily = new FontFamily("Segoe UI"), FontSize = 12 }); // else take the string and create a std Flow doc

            fd.TextAlignment = TextAlignment.Left;
            return fd;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}

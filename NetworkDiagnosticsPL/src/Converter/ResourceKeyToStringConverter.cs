using System;
using System.Windows.Data;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;

namespace NetworkDiagnosticsPL.Converter
{
    /// <summary>
    /// Shows a resource key of the plug-in (the auto-fix step) as its localized text; a key the
    /// resources lack shows as the key itself.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class ResourceKeyToStringConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = value as string;
            if (String.IsNullOrEmpty(key))
                return String.Empty;

            return ApplicationService.GetInstanceOf<ILocalizationService>().GetLocalizedResource("NetworkDiagnostics", key);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

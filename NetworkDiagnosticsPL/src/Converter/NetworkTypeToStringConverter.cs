/*
 * Converts a network category name into a localized display label for WPF bindings, and works one
 * way only. The incoming string is compared with the names of four NetworkCategory members. A
 * match returns the resource of the same category from the "NetworkDiagnostics" resource set,
 * which NetworkDiagnosticsPlugin.ConfigureLocalization registers, so that call must run before any
 * conversion. A null, empty, non-string or unknown value yields an empty string.
 */
using System;
using System.Text;
using System.Windows.Data;
using NetworkDiagnosticsAPI;
using System.Globalization;
using System.Windows;
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Plugins;

namespace NetworkDiagnosticsPL.Converter
{
    [ValueConversion(typeof(string), typeof(string))]
    public class NetworkTypeToStringConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast gives null for a non-string value, so such bindings fall into the
            // empty-string branch below.
            string networkType = value as string;
            if (String.IsNullOrEmpty(networkType))
                return String.Empty;

            // The service is resolved on each conversion rather than cached in the converter.
            ILocalizationService localizationService =
                ApplicationService.GetInstanceOf<ILocalizationService>();

            // String.Equals here is ordinal and case-sensitive, so "work" or "WORK" would not
            // match "Work" and would return an empty string.
            if (networkType.Equals(NetworkCategory.Work.ToString()))
            {
                return localizationService.GetLocalizedResource("NetworkDiagnostics",
                    "MapComputerWorkLocation");
            }
            if (networkType.Equals(NetworkCategory.Public.ToString()))
            {
                return localizationService.GetLocalizedResource("NetworkDiagnostics",
                    "MapComputerPublicLocation");
            }
            if (networkType.Equals(NetworkCategory.Home.ToString()))
            {
                return localizationService.GetLocalizedResource("NetworkDiagnostics",
                    "MapComputerHomeLocation");
            }
            if (networkType.Equals(NetworkCategory.Private.ToString()))
            {
                return localizationService.GetLocalizedResource("NetworkDiagnostics",
                    "MapComputerPrivateLocation");
            }

            return String.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding that uses this converter must be one-way, because writing a value back
            // throws.
            throw new NotSupportedException();
        }
    }
}

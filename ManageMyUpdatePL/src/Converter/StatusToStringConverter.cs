/*
 * Turns a SoftwareUpdateState value into display text for WPF bindings. It picks a resource key
 * for each state and looks that key up through the localization service under the plugin's
 * localization name. A null value, or a state with no case, returns an empty string without any
 * lookup. The two client-managed states share one key, so they show the same text. Conversion only
 * goes one way: ConvertBack throws.
 */
using System;
using System.Windows.Data;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using ManageMyUpdateAPI;

namespace ManageMyUpdatePL.Converter
{
    /// <summary>
    /// Convert given SoftwareUpdateState value to corresponding string value
    /// </summary>
    class StatusToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert the given SoftwareUpdateState value to corresponding string value 
        /// </summary>
        /// <param name="value">SoftwareUpdateState</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>string</returns>
        /// <remarks>
        /// For Incompatible item we need to display 2 string
        /// "Status, Incompatible! RECOMMENDED" 
        /// so we need to convert the status value to Status
        /// </remarks>
        public object Convert(object value, Type targetType
            , object parameter, System.Globalization.CultureInfo culture)
        {
            // The service is fetched on every call, before the null check, so it is resolved even
            // when the result ends up empty.
            var localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            string s = string.Empty;
            // A null value skips the switch and leaves s empty. A non-null value must unbox to
            // SoftwareUpdateState, or the cast below throws.
            if (value != null)
            {
                switch ((SoftwareUpdateState)value)
                {
                   
                    case SoftwareUpdateState.Incompatible:
                        s = @"11.00_UpdateStatus_11";
                        break;
                    case SoftwareUpdateState.PENDING_REBOOT:
                        s = @"11.00_UpdateStatusText_25";
                        break;
                    case SoftwareUpdateState.CompatibleDownloaded:
                        s = @"11.00_UpdateStatusText_14";
                        break;
                    
                    // The install and download variants of the client-managed state both map to
                    // this key, so the view shows the same text for either.
                    case SoftwareUpdateState.CompatibleManagedByClientToInstall:
                        s = @"11.00_UpdateStatusText_15";
                        break;
                    case SoftwareUpdateState.CompatibleManagedByClientToDownload:
                        s = @"11.00_UpdateStatusText_15";
                        break;
                    case SoftwareUpdateState.UnInstallable:
                        s = @"11.00_UpdateStatusText_13";
                        break;
                    case SoftwareUpdateState.RestartRequired:
                        s = @"11.00_UpdateStatusText_26";
                        break;
                    case SoftwareUpdateState.CompatibleInstalled:
                        s = @"11.00_UpdateStatusText_12";
                        break;
                    case SoftwareUpdateState.CompatibleNotDownloaded:
                        s = @"11.00_UpdateStatusText_24";
                        break;
                    // Any state without its own case keeps s empty and is shown as blank text
                    // rather than looked up.
                    default:
                        s = string.Empty;
                        break;
                }
            }
            // Only a non-empty key reaches the lookup, and the returned resource object is turned
            // into text with ToString.
            if (!string.IsNullOrEmpty(s))
                return localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, s).ToString();
            else
                return string.Empty;

        }

        /// <summary>
        /// Only one-way bindings are supported, because pushing text back through a two-way binding
        /// ends here with an exception.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

using System;
using System.Windows.Data;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using ManageMyUpdateAPI;

namespace ManageMyUpdatePL.Converter
{
    /// <summary>
    /// Converter class for Restart value to restart or download string
    /// </summary>
    class RestartOrDownloadToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert the bool value to restart or download string
        /// </summary>
        /// <param name="value">object value containing RestartShutDown value</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Download or Restart string</returns>
        /// <remarks>
        /// For either Restart or Dowload, we want to display the string together,
        /// So, in this converter, we convert RestartShutDown enum value into string
        /// </remarks>
        public object Convert(object value, Type targetType
            , object parameter, System.Globalization.CultureInfo culture)
        {
            // The service is resolved again on every conversion rather than cached.
            var localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            string s = string.Empty;
            if (value != null)
            {
                // Unboxing needs a RestartShutDown value, and a value of another kind such as a
                // string throws InvalidCastException. Null skips the switch and gives an empty
                // string.
                switch ((RestartShutDown)value)
                {
                    
                    case RestartShutDown.Restart:
                        s = @"10.11_Heading_1";
                        break;
                    case RestartShutDown.Restart_AutoInstall:
                        s = @"10.11a_Heading_1";
                        break;
                    default:
                        s = string.Empty;
                        break;
                }
            }
            // The " / " suffix lets this label stand in front of another string in the same text.
            // Values without a label return empty, so no separator is shown.
            if (!string.IsNullOrEmpty(s))
                return localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, s).ToString() + " / ";
            else
                return string.Empty;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

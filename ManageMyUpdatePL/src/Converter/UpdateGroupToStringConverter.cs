/*
 * Maps a SoftwareUpdateGroup to its localized section heading and back again. Convert picks a
 * resource key for each group, treats a null value or an unlisted group as the key "Default", and
 * looks the key up under the plugin's localization name. ConvertBack reverses this by looking up
 * each of the same keys again and comparing the localized text to the incoming value. This means
 * it relies on each key giving distinct text in the current language. Text that matches no heading
 * comes back as OTHER.
 */
using System;
using System.Linq;
using System.Windows.Data;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using ManageMyUpdateAPI;

namespace ManageMyUpdatePL.Converter
{
    /// <summary>
    /// Convert given SoftwareUpdateGroup value to corresponding string value
    /// </summary>
    [ValueConversion(typeof(SoftwareUpdateGroup), typeof(string))]
    public class UpdateGroupToStringConverter : IValueConverter
    {
        #region IValueConverter

        /// <summary>
        /// Convert the given SoftwareUpdateGroup value to corresponding string value 
        /// </summary>
        /// <param name="value">SoftwareUpdateState</param>
        /// <param name="targetType">What is the target type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Group name associated with the converter value</returns>
        public object Convert(object value, Type targetType
            , object parameter, System.Globalization.CultureInfo culture)
        {
            string s = string.Empty;
            SoftwareUpdateGroup group;
            // A null value is treated as OTHER, so a lookup is still done and the "Default"
            // heading is returned.
            if (value != null)
                group = (SoftwareUpdateGroup)value;
            else
                group = SoftwareUpdateGroup.OTHER;

            // The service is resolved on each call, and ToString is called on the result of its
            // lookup.
            var localizationService = ApplicationService.GetInstanceOf<MiteVelToolkit.Localization.ILocalizationService>();


            switch (group)
            {
                case SoftwareUpdateGroup.OS_UPDATE:
                    s = "11.00_Section_4";
                    break;
                case SoftwareUpdateGroup.FIRMWARE:
                    s = "11.00_Section_3";
                    break;
                case SoftwareUpdateGroup.DRIVERS:
                    s = "11.00_Section_2";
                    break;
                case SoftwareUpdateGroup.APPLICATIONS:
                    s = "11.00_Section_1";
                    break;
                // OTHER and any unlisted group share the "Default" key, so ConvertBack maps that
                // heading to OTHER, never back to the unlisted value.
                case SoftwareUpdateGroup.OTHER:
                    s = "Default";
                    break;
                default:
                    s = "Default";
                    break;
            }

            // For example, DRIVERS selects "11.00_Section_2", and the text stored for that key in
            // the current language is returned.
            return localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, s).ToString();


        }

        /// <summary>
        /// The value must be non-null, because its ToString is called for each comparison below.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // This default is kept when the incoming text equals none of the headings.
            var sUpdateGroup = SoftwareUpdateGroup.OTHER;
            var localizationService = ApplicationService.GetInstanceOf<MiteVelToolkit.Localization.ILocalizationService>();

            // First check OS, it should be different from other
            if (value.ToString() == localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, "11.00_Section_4").ToString())
            {
                // The comparisons run in a fixed order and the first match wins, so if two keys
                // gave the same text, the earlier group would be chosen.
                sUpdateGroup = SoftwareUpdateGroup.OS_UPDATE;
            }
            else if (value.ToString() == localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, "11.00_Section_3").ToString())
            { sUpdateGroup = SoftwareUpdateGroup.FIRMWARE; }
            else if (value.ToString() == localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, "11.00_Section_2").ToString())
            { sUpdateGroup = SoftwareUpdateGroup.DRIVERS; }
            else if (value.ToString() == localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, "11.00_Section_1").ToString())
            { sUpdateGroup = SoftwareUpdateGroup.APPLICATIONS; }
            else if (value.ToString() == localizationService.GetLocalizedResource(Constant.PLUGIN_LOCALIZATION_NAME, "Default").ToString())
            { sUpdateGroup = SoftwareUpdateGroup.OTHER; }
            // Matching uses exact, case-sensitive string equality against the current
            // localization, so text from another language or with different casing falls through
            // to OTHER.
            return sUpdateGroup;
        }
        #endregion
    }


}

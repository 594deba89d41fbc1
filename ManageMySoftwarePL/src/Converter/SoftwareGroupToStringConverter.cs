namespace ManageMySoftwarePL.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ManageMySoftwareAPI;
    using MiteVelToolkit.App.AppCore;
    using MiteVelToolkit.Localization;

    /// <summary>
    /// The software group to string converter
    /// </summary>
    [ValueConversion(typeof(SoftwareGroup), typeof(string))]
    public class SoftwareGroupToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The converted object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty for an undefined enum value, so the lookup below is then asked for an
            // empty key.
            string GroupString = string.Empty;

            // A null binding value is shown as the needs-update text rather than failing the cast;
            // any other non-SoftwareGroup value throws InvalidCastException.
            SoftwareGroup softwareGroup = value == null ? SoftwareGroup.NeedUpdate : (SoftwareGroup)value;

            ILocalizationService localizedString = ApplicationService.GetInstanceOf<ILocalizationService>();
            // Each group maps to a resource key of the plugin's string table; note the
            // can-be-updated key ends in "3e", not "3d".
            switch (softwareGroup)
            {
                case SoftwareGroup.NotInstalled:
                    GroupString = "10.00_Section_3a";
                    break;
                case SoftwareGroup.NotApproved:
                    GroupString = "10.00_Section_3b";
                    break;
                case SoftwareGroup.NeedUpdate:
                    GroupString = "10.00_Section_3c";
                    break;
                case SoftwareGroup.CanBeUpdated:
                    GroupString = "10.00_Section_3e";
                    break;
                default:
                    break;
            }

            // Resources are looked up under PLUGIN_NAME, so that constant must match the name the
            // plugin's strings are registered with.
            return localizedString.GetLocalizedResource(Constants.PLUGIN_NAME, GroupString).ToString();
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way only; a two-way binding with this converter throws when the
            // target changes.
            throw new NotImplementedException();
        }
    }
}

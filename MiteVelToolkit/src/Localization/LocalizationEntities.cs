namespace MiteVelToolkit.Localization
{
    /// <summary>
    /// A menu text to be localized: its key in a plug-in's resources, the countries it shows in,
    /// and the key of a text appended to it.
    /// </summary>
    public class MenuLocalizationEntity
    {
        public string DisplayKey { get; set; }
        public string PluginName { get; set; }
        public string CountryFilter { get; set; }
        public string AppendStringKey { get; set; }

        /// <summary>The text shown for DisplayKey: the plug-in's resource, else the host's, else the key.</summary>
        public string DisplayText
        {
            get
            {
                var localization = App.AppCore.AppCore.ApplicationService == null ? null
                    : App.AppCore.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                return localization == null ? DisplayKey : localization.GetLocalizedResource(PluginName, DisplayKey);
            }
        }
    }

    /// <summary>The localized description of a live tile.</summary>
    public class LiveTilesLocalizationEntity : MenuLocalizationEntity
    {
    }
}

using System.Globalization;
using System.Resources;

namespace MiteVelToolkit.Localization
{
    /// <summary>
    /// The translated texts and resources of the host and its plug-ins. Each plug-in hands over
    /// its ResourceManager under its name; the host's own go under null.
    /// </summary>
    public interface ILocalizationService
    {
        LocalizationScope LocalizationScope { get; set; }

        void SetUICulture(CultureInfo culture);

        /// <summary>The name of the UI culture, such as "en-US".</summary>
        string UICulture { get; }

        /// <summary>Registers the resources of a plug-in; null or "" for the host's own.</summary>
        void AssignResourcesForPlugin(string pluginName, ResourceManager resourceManager);

        /// <summary>
        /// The resource under key: the plug-in's, else the host's. A text that is found nowhere
        /// comes back as the key itself, never null.
        /// </summary>
        string GetLocalizedResource(string pluginName, string key);

        T GetLocalizedResource<T>(string pluginName, string key);
    }

    /// <summary>Which parts the host localizes itself.</summary>
    public enum LocalizationScope
    {
        Host,
        TrayAndHelpMenuOnly,
        Manual
    }
}

using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;

namespace MiteVelToolkit.Localization
{
    /// <summary>
    /// The language the suite runs in, and the folder of its language files beside the program
    /// (Contact\langregion\&lt;region&gt;\&lt;culture&gt;).
    /// </summary>
    public interface ILocalizationSupport
    {
        /// <summary>The UI culture's name, such as "en-US".</summary>
        string GetCurrentCultureName();

        /// <summary>The full path of the folder that holds the current language's files.</summary>
        string GetLangPath();

        /// <summary>The region and culture of the language, such as US\en-US, as the suite's programs take it.</summary>
        string GetRegionFolder();

        /// <summary>The two-letter region of the UI culture, such as "US".</summary>
        string GetCurrentRegion();
    }

    /// <summary>
    /// Needs no container, so the program's start can use it before any part is composed.
    /// </summary>
    [Export(typeof(ILocalizationSupport))]
    public class LocalizationSupport : ILocalizationSupport
    {
        public string GetCurrentCultureName()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public string GetLangPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contact", "langregion", GetRegionFolder());
        }

        public string GetRegionFolder()
        {
            string culture = GetCurrentCultureName();
            try
            {
                return new RegionInfo(culture).TwoLetterISORegionName + "\\" + culture;
            }
            catch (ArgumentException)
            {
                return "US\\en-US";
            }
        }

        /// <summary>The two-letter region of the UI culture, such as "US"; empty for a culture of no region.</summary>
        public string GetCurrentRegion()
        {
            try
            {
                return new RegionInfo(GetCurrentCultureName()).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>Raised when the localized parts of the shell are to be filled again.</summary>
    public class LocalizationCompositionEvent : EventArgs
    {
        public LocalizationCompositionEvent(string pluginName)
        {
            PluginName = pluginName;
        }

        public string PluginName { get; private set; }
    }
}

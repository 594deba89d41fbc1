using System.Globalization;
using System.Resources;

namespace BatteryCheckPL
{
    /// <summary>Shows another page, handing it the page's model.</summary>
    public delegate void ChangePage(object model);

    /// <summary>The language the battery program runs in.</summary>
    public class LocalizationSupport : MiteVelToolkit.Localization.LocalizationSupport
    {
        /// <summary>The culture of the user's language and region, such as en-US.</summary>
        public CultureInfo GetLanguageRegion()
        {
            return new CultureInfo(GetCurrentCultureName());
        }
    }

    /// <summary>The pages' texts (Properties/Resources.resx) in the culture the program set.</summary>
    public static class LocalizationService
    {
        private static readonly ResourceManager Texts = new ResourceManager("BatteryCheckPL.Properties.Resources", typeof(LocalizationService).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string GetString(string key)
        {
            return Texts.GetString(key, Culture) ?? key;
        }
    }
}

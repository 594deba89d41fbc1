/*
 * Keeps the metrics-collection switch in an XML file under the program data path, with a
 * per-language copy holding the defaults. Reading uses the saved file when it exists and the
 * language copy otherwise. Saving starts from the saved document, else the defaults, else a fresh
 * skeleton, then sets the value attribute and writes the result to the data path. Load turns a
 * missing or unreadable file into null, and Read turns null or a bad value into false.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MetricsAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Localization;

namespace MetricsPhilatelistBL
{
    /// <summary>
    /// The Metrics page's settings, kept in Config\MetricsSetting.config of the data folder as the tray
    /// writes it from the installer's choice (&lt;...&gt;&lt;...&gt;&lt;EnableMetricsCollect value="True"/&gt;);
    /// the user's language folder holds the defaults (Config\MetricsSetting.config there). A missing
    /// file or setting means metrics are not collected.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMetricsConfigSettingManager))]
    public class MetricsConfigSettingMgr : IMetricsConfigSettingManager
    {
        private const string CONFIGURATION_FILE_NAME = @"Config\MetricsSetting.config";
        private const string ENABLE_METRICS_COLLECT = "EnableMetricsCollect";

        [Import(AllowDefault = true)]
        private ILocalizationSupport _localizationSupport;

        private static string ConfigFile
        {
            get { return VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME; }
        }

        public MetricsConfigSettings GetConfigSetting()
        {
            // Only the file's existence decides here: a saved file that exists but fails to load
            // reads as disabled, without falling back to the defaults.
            return Read(File.Exists(ConfigFile) ? ConfigFile : DefaultFile);
        }

        public void SaveConfigSetting(MetricsConfigSettings configSettings)
        {
            // Reusing an existing document keeps any other elements it holds; only the switch's
            // attribute changes.
            XDocument config = Load(ConfigFile) ?? Load(DefaultFile)
                ?? new XDocument(new XElement("Configuration", new XElement("MetricsSetting", new XElement(ENABLE_METRICS_COLLECT))));
            XElement setting = config.Descendants(ENABLE_METRICS_COLLECT).FirstOrDefault();
            if (setting == null)
            {
                // A new element goes under the root's first child (the section) or, when the root
                // has no children, under the root itself.
                setting = new XElement(ENABLE_METRICS_COLLECT);
                (config.Root.Elements().FirstOrDefault() ?? config.Root).Add(setting);
            }
            // bool.ToString writes True or False, which bool.TryParse in Read accepts.
            setting.SetAttributeValue("value", configSettings.EnableMetricsCollect.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            config.Save(ConfigFile);
        }

        public MetricsConfigSettings RestoreConfigSetting()
        {
            return Read(DefaultFile);
        }

        public MetricsConfigSettings Cancel()
        {
            return GetConfigSetting();
        }

        private string DefaultFile
        {
            get
            {
                // With no imported localization support, a new one supplies the language folder.
                ILocalizationSupport localizationSupport = _localizationSupport ?? new LocalizationSupport();
                return Path.Combine(localizationSupport.GetLangPath(), CONFIGURATION_FILE_NAME);
            }
        }

        private static MetricsConfigSettings Read(string file)
        {
            var settings = new MetricsConfigSettings();
            XDocument config = Load(file);
            XElement setting = config != null ? config.Descendants(ENABLE_METRICS_COLLECT).FirstOrDefault() : null;
            bool enabled;
            // For example, value="True" or value="true" gives true; "yes", a missing attribute or
            // a missing element gives false.
            settings.EnableMetricsCollect = setting != null && bool.TryParse((string)setting.Attribute("value"), out enabled) && enabled;
            return settings;
        }

        private static XDocument Load(string file)
        {
            try
            {
                return File.Exists(file) ? XDocument.Load(file) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MiteVelToolkit.App
{
    /// <summary>
    /// The suite's settings by section and key, such as ("ManageMyUpdate", "EnableGURU").
    /// </summary>
    public interface IConfigManager
    {
        /// <summary>The setting's value, or null when it is not set.</summary>
        string GetConfig(string section, string key);

        string GetConfig(string section, string key, string defaultValue);
    }

    /// <summary>
    /// Reads the settings from Configuration.xml beside the program, where each setting is an
    /// element under its section with a "value" attribute, as the tray reads its timers from the
    /// same file: &lt;Configuration&gt;&lt;ManageMyUpdate&gt;&lt;EnableGURU value="true"/&gt;...
    /// </summary>
    [Export(typeof(IConfigManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigManager : IConfigManager
    {
        public const string CONFIGURATION_FILE_NAME = "Configuration.xml";

        private XDocument _settings;

        public string GetConfig(string section, string key)
        {
            return GetConfig(section, key, null);
        }

        public string GetConfig(string section, string key, string defaultValue)
        {
            XDocument settings = Load();
            if (settings == null || settings.Root == null)
            {
                return defaultValue;
            }
            XElement setting = settings.Root.Elements(section).Elements(key).FirstOrDefault();
            XAttribute value = setting != null ? setting.Attribute("value") : null;
            return value != null ? value.Value : defaultValue;
        }

        private XDocument Load()
        {
            if (_settings == null)
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIGURATION_FILE_NAME);
                try
                {
                    _settings = File.Exists(file) ? XDocument.Load(file) : new XDocument();
                }
                catch (Exception)
                {
                    _settings = new XDocument();
                }
            }
            return _settings;
        }
    }
}

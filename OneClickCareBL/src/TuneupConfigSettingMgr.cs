using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// The tune-up's settings, kept in Config\SystemTuneupSetting.config of the data folder as the tray writes
    /// them from the old options (&lt;Configuration&gt;&lt;SystemTuneup&gt;&lt;SystemTuneupOptions value="5"/&gt;: the bits of
    /// Tuneup's cleaners and registry defragmenter) and the disk defragmenter, a setting of its own
    /// (&lt;HardDiskDefragmenter value="true"/&gt;, never made where absent). The user's language folder holds the
    /// defaults (Config\SystemTuneupSetting.config there).
    /// </summary>
    [Export(typeof(ITuneupConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TuneupConfigSettingMgr : ITuneupConfigSettingManager
    {
        private const string CONFIG_FOLDER = "Config";
        private const string CONFIGURATION_FILE_NAME = "SystemTuneupSetting.config";

        [Import(AllowDefault = true)]
        private ILocalizationSupport _localizationSupport;

        public TuneupConfigSettings GetConfigSetting()
        {
            string file = Path.Combine(VCPathManager.VCProgramDataPath, CONFIG_FOLDER, CONFIGURATION_FILE_NAME);
            if (!File.Exists(file))
            {
                file = Path.Combine((_localizationSupport ?? new LocalizationSupport()).GetLangPath(), CONFIG_FOLDER, CONFIGURATION_FILE_NAME);
            }
            XDocument config = null;
            try
            {
                config = File.Exists(file) ? XDocument.Load(file) : null;
            }
            catch (Exception)
            {
            }

            int.TryParse(Setting(config, "SystemTuneupOptions"), out int options);
            var tuneup = (Tuneup)options;
            return new TuneupConfigSettings
            {
                HardDiskCleaner = (tuneup & Tuneup.HardDiskCleaner) != Tuneup.None,
                RegistryCleaner = (tuneup & Tuneup.RegistryCleaner) != Tuneup.None,
                RegistryDefragmenter = (tuneup & Tuneup.RegistryDefragmenter) != Tuneup.None,
                HardDiskDefragmenter = bool.TryParse(Setting(config, "HardDiskDefragmenter"), out bool defragmenter) ? defragmenter : (bool?)null
            };
        }

        private static string Setting(XDocument config, string name)
        {
            XElement setting = config == null ? null : config.Descendants(name).FirstOrDefault();
            return setting == null ? null : (string)setting.Attribute("value");
        }
    }
}

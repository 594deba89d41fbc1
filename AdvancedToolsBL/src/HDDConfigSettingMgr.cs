/*
 * Reads and writes two boolean settings, the advanced-diagnostics switch and the pay-as-you-go
 * switch, kept as the value attributes of EnableAdvance and UsePayAsYouGo elements in an XML file
 * under the program-data folder. ParseConfigurationFile first copies the language folder's version
 * of the file into place when the user file is missing, and then loads the user file. Defaults
 * come straight from the language folder's version. In audit mode nothing touches disk:
 * SaveConfigSetting keeps the values in two private fields and ParseConfigurationFile returns
 * them. SaveConfigSetting compares against a fresh read, so it writes and raises OnConfigChanged
 * only when something differs.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel.Composition;

using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.App;
using MiteVelToolkit.AuditMode;
using AdvancedToolsAPI;

namespace AdvancedToolsBL
{
    /// <summary>
    /// Shared creation means one instance per MEF container, so every importer sees the same
    /// audit-mode fields; RebootToBiosPlugin builds its own instance with new, which gets separate
    /// fields and no import.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHDDConfigSettingManager))]
    public class HDDConfigSettingMgr : IHDDConfigSettingManager
    {
        private const string CONFIGURATION_FILE_NAME = @"Config\HDDSetting.config";
        /// <summary>
        /// The two parts are joined with no separator in between, so the result is a valid path
        /// only if the program-data path already ends in a backslash.
        /// </summary>
        private string _configFile = VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;
        private const string ENABLE_ADVANCE = "EnableAdvance";
        private const string USE_PAY_AS_YOU_GO = "UsePayAsYouGo";

        /// <summary>
        /// localizationSupport instance
        /// </summary>
        [Import]
        private ILocalizationSupport _localSupport;

        #region IHDDConfigSettingsManager implement

        /// <summary>
        /// Holds the last settings passed to SaveConfigSetting, or the empty instance from the
        /// constructor; the read methods here go to the file or the audit fields and never read
        /// this property.
        /// </summary>
        public HDDConfigSettings ConfigSettings
        {
            get;
            set;
        }
        
        /// <summary>
        /// Audit mode interface
        /// </summary>
        private IAuditMode audit = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();

        /// <summary>
        /// Advance audit flag
        /// </summary>
        private bool advanceAuditValue = false;

        /// <summary>
        /// Use pay as you go. default false
        /// </summary>
        private bool usePayAsYouGo = false;

        public HDDConfigSettingMgr()
        {
            ConfigSettings = new HDDConfigSettings();
        }
        
        public HDDConfigSettings GetConfigSetting()
        {
            // There is no cache, so each call rereads the file and may first copy the default file
            // into place.
            return ParseConfigurationFile();
        }

        public void SaveConfigSetting(HDDConfigSettings configSettings)
        {
            // The comparison is against a fresh read, not against ConfigSettings, so passing
            // values equal to what is stored writes nothing and raises no event.
            if (!GetConfigSetting().Equals(configSettings))
            {
                ConfigSettings = configSettings;

                if (audit.IsInAuditMode())
                {
                    advanceAuditValue = configSettings.ShowAdvancedDiagnostics;
                    usePayAsYouGo = configSettings.ConnectPayAsYouGo;
                }
                else
                {
                    // GetConfigSetting above has already tried to copy the default file into
                    // place, so the user file normally exists here; if neither file exists, the
                    // write is skipped but ConfigSettings and the event still change.
                    SaveSettingToFile(ConfigSettings);
                }

                // Handlers run synchronously on the caller's thread, after the save.
                if (OnConfigChanged != null)
                {
                    OnConfigChanged();
                }
            }
        }

        public event AdvancedToolsAPI.EventHandler OnConfigChanged;
        #endregion
        /// <summary>
        /// Restore to default setting
        /// </summary>
        /// <returns></returns>
        public HDDConfigSettings RestoreConfigSetting()
        {
            HDDConfigSettings defaultConfig = new HDDConfigSettings();
            // The values come from the language folder's file, not the user file, and are not
            // saved; passing true also copies that file into place when the user file is missing,
            // and if the language file is absent a fresh HDDConfigSettings is returned.
            defaultConfig = GetDefaultConfigurationSettings(true);
            return defaultConfig;
        }

        /// <summary>
        /// Parse config file
        /// </summary>
        public HDDConfigSettings ParseConfigurationFile()
        {
            var retValue = new HDDConfigSettings();

            string defaultConfigFilePath = string.Empty;

            if (null == _localSupport)
            {
                _localSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }

            // For example, a language path L gives L\Config\HDDSetting.config, the same relative
            // name the user file uses.
            defaultConfigFilePath = _localSupport.GetLangPath() + "\\" + CONFIGURATION_FILE_NAME;

            if (audit.IsInAuditMode())
            {
                retValue.ShowAdvancedDiagnostics = advanceAuditValue;
                retValue.ConnectPayAsYouGo = usePayAsYouGo;
            }
            else
            {
                // The copy runs before the existence check below, so the first read on a new
                // machine finds the seeded user file instead of returning defaults.
                CopyDefaultFiles(defaultConfigFilePath, true);
        
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops Load from fetching external resources such as DTDs
                // referenced by the file.
                xmlDoc.XmlResolver = null;

                if (File.Exists(_configFile))
                {
                    xmlDoc.Load(_configFile);

                    XmlNodeList settingEnableAdvanveNode = xmlDoc.GetElementsByTagName(ENABLE_ADVANCE);

                    if (null != settingEnableAdvanveNode && settingEnableAdvanveNode.Count > 0)
                    {
                        // Only the first EnableAdvance element anywhere in the document counts;
                        // Convert.ToBoolean accepts "True" or "False" in any case and throws
                        // FormatException for other text, and a missing element leaves the
                        // default.
                        retValue.ShowAdvancedDiagnostics = Convert.ToBoolean(settingEnableAdvanveNode[0].Attributes["value"].Value);
                    }

                    XmlNodeList settingUsePayAsYouGoNode = xmlDoc.GetElementsByTagName(USE_PAY_AS_YOU_GO);

                    if (null != settingUsePayAsYouGoNode && settingUsePayAsYouGoNode.Count > 0)
                    {
                        retValue.ConnectPayAsYouGo = Convert.ToBoolean(settingUsePayAsYouGoNode[0].Attributes["value"].Value); 
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// SaveSettingToFile
        /// </summary>
        /// <param name="setting"></param>
        private void SaveSettingToFile(HDDConfigSettings setting)
        {
            // If the user file is missing, the method returns without creating it.
            if (File.Exists(_configFile))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(_configFile);

                XmlNodeList settingEnableAdvanceNode = xmlDoc.GetElementsByTagName(ENABLE_ADVANCE);

                // modify xml node
                if (null != settingEnableAdvanceNode && settingEnableAdvanceNode.Count > 0)
                {
                    // bool.ToString writes "True" or "False", which the readers' Convert.ToBoolean
                    // parses back; elements are only updated, never added, so a setting with no
                    // element is silently not saved.
                    settingEnableAdvanceNode[0].Attributes["value"].Value = setting.ShowAdvancedDiagnostics.ToString();
                }

                XmlNodeList settingUsePayAsYouGoNode = xmlDoc.GetElementsByTagName(USE_PAY_AS_YOU_GO);
                if (null != settingUsePayAsYouGoNode && settingUsePayAsYouGoNode.Count > 0)
                {
                    settingUsePayAsYouGoNode[0].Attributes["value"].Value = setting.ConnectPayAsYouGo.ToString();
                }

                // save xml file                    
                xmlDoc.Save(_configFile);
            }
        }

        /// <summary>
        /// Get Default Configuration Settings
        /// </summary>
        /// <param name="copyFlag"></param>
        private HDDConfigSettings GetDefaultConfigurationSettings(bool copyFlag)
        {
            var retValue = new HDDConfigSettings();

            string defaultConfigFilePath = string.Empty;

            if (null == _localSupport)
            {
                _localSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }

            defaultConfigFilePath = _localSupport.GetLangPath() + "\\" + CONFIGURATION_FILE_NAME;

            // Without a language-folder file, the fresh object's defaults are returned and nothing
            // is copied.
            if (File.Exists(defaultConfigFilePath))
            {
                CopyDefaultFiles(defaultConfigFilePath, copyFlag);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(defaultConfigFilePath);

                XmlNodeList settingEnableAdvanceNode = xmlDoc.GetElementsByTagName(ENABLE_ADVANCE);

                if (null != settingEnableAdvanceNode && settingEnableAdvanceNode.Count > 0)
                {
                    retValue.ShowAdvancedDiagnostics = Convert.ToBoolean(settingEnableAdvanceNode[0].Attributes["value"].Value);
                }

                XmlNodeList settingUsePayAsYouGoNode = xmlDoc.GetElementsByTagName(USE_PAY_AS_YOU_GO);

                if (null != settingUsePayAsYouGoNode && settingUsePayAsYouGoNode.Count > 0)
                {
                    retValue.ConnectPayAsYouGo = Convert.ToBoolean(settingUsePayAsYouGoNode[0].Attributes["value"].Value);
                }
            }

            return retValue;
        }

        private void CopyDefaultFiles(string defaultConfigFilePath, bool copyFlag)
        {
            // The copy needs all three conditions: no user file yet, copyFlag true, and a default
            // file to copy; an existing user file is never overwritten.
            if (!File.Exists(_configFile) && copyFlag != false && File.Exists(defaultConfigFilePath))
            {
                string sConfigPath = _configFile.Substring(0, _configFile.LastIndexOf("\\"));
                if (!Directory.Exists(sConfigPath))
                {
                    Directory.CreateDirectory(sConfigPath);
                }
                File.Copy(defaultConfigFilePath, _configFile);
            }
        }

        public HDDConfigSettings Cancel()
        {
           // Cancel drops unsaved edits by rereading the stored values, the same result as
           // GetConfigSetting.
           return GetConfigSetting();
        }
    }
}

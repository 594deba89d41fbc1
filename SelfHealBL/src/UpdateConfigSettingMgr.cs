/*
 * Loads, saves and resets the four auto-update settings, kept as value attributes in an XML file
 * under the program-data Config folder. When that file is missing, the language folder's default
 * copy is read and copied into place. Hard-coded defaults mean a missing or unreadable file still
 * yields values. In audit mode nothing is written: the first read is cached in _configSettingTemp,
 * and later reads, saves and cancels use that cache. Outside audit mode each read parses the file
 * again and mirrors it into ConfigSettings.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using SelfHealAPI;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;

namespace SelfHealBL
{
    [Export(typeof(SelfHealAPI.ISelfHealConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateConfigSettingMgr : ISelfHealConfigSettingManager
    {
        /// <summary>
        /// Relative path, combined with the program-data folder for the user file and with the
        /// language path for the default file.
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = "Config\\UpdateSetting.config";
        private const string SETTING_NODE_NAME = "SoftwareUpdateSetting";
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";
        private const string MITEVEL_UPDATES = "MiteVelUpdates";
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";
        /// <summary>
        /// Attribute that carries each setting's true or false text.
        /// </summary>
        private const string VAULE = "value";

        [Import]
        private ILocalizationSupport _localizationSupport;
        public SelfHealAPI.SelfHealConfigSettings ConfigSettings { get; set; }

        /// <summary>
        /// _configFile is set once in the constructor; _defaultConfigFile and _langregionPath are
        /// filled on first use of the defaults.
        /// </summary>
        string _configFile = string.Empty;
        string _defaultConfigFile = string.Empty;
        string _langregionPath = string.Empty;
        /// <summary>
        /// Audit-mode cache; null until the first read or save in audit mode.
        /// </summary>
        SelfHealAPI.SelfHealConfigSettings _configSettingTemp = null;

        public UpdateConfigSettingMgr()
        {
            this.ConfigSettings = new SelfHealAPI.SelfHealConfigSettings();
            this._configFile = System.IO.Path.Combine(VCPathManager.VCProgramDataPath, CONFIGURATION_FILE_NAME);
        }

        /// <summary>
        /// 獲取配置檔案中的 SelfHealConfigSettings 值
        /// </summary>
        /// <returns></returns>
        public SelfHealAPI.SelfHealConfigSettings GetConfigSetting()
        {
            // In audit mode the file is parsed only once and ConfigSettings is not updated. The
            // returned object is a copy of the cache, so a caller changing it does not change the
            // cache.
            SelfHealAPI.SelfHealConfigSettings returnObj = new SelfHealAPI.SelfHealConfigSettings();

            if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                if (_configSettingTemp == null)
                {
                    _configSettingTemp = new SelfHealAPI.SelfHealConfigSettings();
                    this._configSettingTemp = this.ParseConfigurationFile();

                    returnObj.AutoInstallUpdates = this._configSettingTemp.AutoInstallUpdates;
                    returnObj.AutoInstallOnlyCriticalUpdates = this._configSettingTemp.AutoInstallOnlyCriticalUpdates;
                    returnObj.MiteVelUpdates = this._configSettingTemp.MiteVelUpdates;
                    returnObj.EnableSelfUpdate = this._configSettingTemp.EnableSelfUpdate;
                }
                else
                {
                    returnObj.AutoInstallUpdates = this._configSettingTemp.AutoInstallUpdates;
                    returnObj.AutoInstallOnlyCriticalUpdates = this._configSettingTemp.AutoInstallOnlyCriticalUpdates;
                    returnObj.MiteVelUpdates = this._configSettingTemp.MiteVelUpdates;
                    returnObj.EnableSelfUpdate = this._configSettingTemp.EnableSelfUpdate;
                }
            }
            else
            {
                // Outside audit mode the file is reread on each call, so edits made to it since
                // the last call are picked up.
                returnObj = this.ParseConfigurationFile();

                ConfigSettings.AutoInstallUpdates = returnObj.AutoInstallUpdates;
                ConfigSettings.AutoInstallOnlyCriticalUpdates = returnObj.AutoInstallOnlyCriticalUpdates;
                ConfigSettings.MiteVelUpdates = returnObj.MiteVelUpdates;
                ConfigSettings.EnableSelfUpdate = returnObj.EnableSelfUpdate;
            }

            return returnObj;
        }

        /// <summary>
        /// 保存 SelfHealConfigSettings 值到配置檔案中
        /// </summary>
        /// <param name="configSettings"></param>
        public void SaveConfigSetting(SelfHealAPI.SelfHealConfigSettings configSettings)
        {
            // ConfigSettings keeps the caller's object, not a copy.
            this.ConfigSettings = configSettings;

            if (!MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                // Writes are skipped in audit mode; there the values live only in this instance's
                // cache.
                this.SaveSettingToFile(this.ConfigSettings, false);
            }
            else
            {
                // A save before any read creates the cache, so a later GetConfigSetting returns
                // these values without parsing the file.
                if (this._configSettingTemp == null)
                {
                    this._configSettingTemp = new SelfHealAPI.SelfHealConfigSettings();
                }

                this._configSettingTemp.AutoInstallUpdates = configSettings.AutoInstallUpdates;
                this._configSettingTemp.AutoInstallOnlyCriticalUpdates = configSettings.AutoInstallOnlyCriticalUpdates;
                this._configSettingTemp.MiteVelUpdates = configSettings.MiteVelUpdates;
                this._configSettingTemp.EnableSelfUpdate = configSettings.EnableSelfUpdate;
            }

        }

        /// <summary>
        /// 設置為默認值
        /// </summary>
        public SelfHealAPI.SelfHealConfigSettings RestoreConfigSetting()
        {
            // Returns the default values without copying the default file or saving; a caller must
            // pass the result to SaveConfigSetting to keep it.
            return this.GetDefaultSettingVaule(false);
        }

        /// <summary>
        /// 取消
        /// </summary>
        public SelfHealAPI.SelfHealConfigSettings Cancel()
        {
            SelfHealAPI.SelfHealConfigSettings returnObj = new SelfHealAPI.SelfHealConfigSettings();

            if (!MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                // Discards unsaved edits by rereading the file. In audit mode it returns the
                // cache, or a fresh settings object with its own initial values if nothing was
                // read or saved yet.
                returnObj = this.GetConfigSetting();
            }
            else
            {
                if (this._configSettingTemp != null)
                {
                    returnObj.AutoInstallUpdates = this._configSettingTemp.AutoInstallUpdates;
                    returnObj.AutoInstallOnlyCriticalUpdates = this._configSettingTemp.AutoInstallOnlyCriticalUpdates;
                    returnObj.MiteVelUpdates = this._configSettingTemp.MiteVelUpdates;
                    returnObj.EnableSelfUpdate = this._configSettingTemp.EnableSelfUpdate;
                }
            }

            return returnObj;
        }


        #region private funcs

        /// <summary>
        /// 獲取默認值
        /// </summary>
        /// <returns></returns>
        private SelfHealAPI.SelfHealConfigSettings GetDefaultSettingVaule(bool copyFlag)
        {
            // Hard-coded defaults apply when the language default file is missing or unreadable.
            SelfHealAPI.SelfHealConfigSettings returnObj = new SelfHealAPI.SelfHealConfigSettings();

            returnObj.AutoInstallUpdates = true;
            returnObj.AutoInstallOnlyCriticalUpdates = false;
            returnObj.MiteVelUpdates = true;/*LM-166961: this is 8.0 request*/
            returnObj.EnableSelfUpdate = true;

            // The language path is looked up once and cached. An empty result leaves
            // _defaultConfigFile empty, so the File.Exists check fails and the hard-coded values
            // are returned.
            if (string.IsNullOrEmpty(this._langregionPath))
            {
                this._langregionPath = this.GetLangregionPath();
            }

            if (!string.IsNullOrEmpty(this._langregionPath))
            {
                _defaultConfigFile = System.IO.Path.Combine(this._langregionPath, CONFIGURATION_FILE_NAME);
            }

            try
            {
                if (System.IO.File.Exists(this._defaultConfigFile))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(this._defaultConfigFile);
                    XmlNodeList nodeList = null;
                    // Each setting comes from the first element with that tag name. A value that
                    // is not true or false throws, and the catch keeps the values read before it.
                    nodeList = xmlDoc.GetElementsByTagName(AUTO_INSTALL_UPDATES);

                    if (nodeList != null)
                    {
                        returnObj.AutoInstallUpdates = Convert.ToBoolean(nodeList[0].Attributes[VAULE].Value);
                    }

                    nodeList = xmlDoc.GetElementsByTagName(AUTO_INSTALL_ONLY_CRITICAL_UPDATES);

                    if (nodeList != null)
                    {
                        returnObj.AutoInstallOnlyCriticalUpdates = Convert.ToBoolean(nodeList[0].Attributes[VAULE].Value);
                    }

                    nodeList = xmlDoc.GetElementsByTagName(MITEVEL_UPDATES);

                    if (nodeList != null)
                    {
                        returnObj.MiteVelUpdates = Convert.ToBoolean(nodeList[0].Attributes[VAULE].Value);
                    }

                    nodeList = xmlDoc.GetElementsByTagName(ENABLE_SELF_UPDATE);

                    if (nodeList != null)
                    {
                        returnObj.EnableSelfUpdate = Convert.ToBoolean(nodeList[0].Attributes[VAULE].Value);
                    }

                    // Only ParseConfigurationFile asks for the copy, and only after finding the
                    // user file absent, so no existing user file is replaced.
                    if (copyFlag)
                    {
                        System.IO.File.Copy(this._defaultConfigFile, this._configFile);
                    }
                }
            }
            catch
            { }

            return returnObj;
        }

        /// <summary>
        /// 解析 Self Heal 配置檔案
        /// </summary>
        /// <returns></returns>
        private SelfHealAPI.SelfHealConfigSettings ParseConfigurationFile()
        {
            // Values start at the same hard-coded defaults, so settings absent from the file keep
            // them.
            SelfHealAPI.SelfHealConfigSettings returnObj = new SelfHealAPI.SelfHealConfigSettings();

            returnObj.AutoInstallUpdates = true;
            returnObj.AutoInstallOnlyCriticalUpdates = false;
            returnObj.MiteVelUpdates = true;
            returnObj.EnableSelfUpdate = true;

            if (System.IO.File.Exists(this._configFile))
            {
                try
                {
                    StreamReader fileStreamReader = new StreamReader(this._configFile);
                    XmlReader settingsReader = XmlReader.Create(fileStreamReader);
                    // Elements are matched by name anywhere in the file. A missing value attribute
                    // reads as false, and a repeated element overwrites the earlier value.
                    while (settingsReader.Read())
                    {
                        if (settingsReader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        if (settingsReader.Name == AUTO_INSTALL_UPDATES)
                        {
                            var attr = settingsReader[VAULE];
                            var strValue = attr ?? bool.FalseString;
                            returnObj.AutoInstallUpdates = Boolean.Parse(strValue);
                        }
                        if (settingsReader.Name == AUTO_INSTALL_ONLY_CRITICAL_UPDATES)
                        {
                            var attr = settingsReader[VAULE];
                            var strValue = attr ?? bool.FalseString;
                            returnObj.AutoInstallOnlyCriticalUpdates = Boolean.Parse(strValue);
                        }
                        if (settingsReader.Name == MITEVEL_UPDATES)
                        {
                            var attr = settingsReader[VAULE];
                            var strValue = attr ?? bool.FalseString;
                            returnObj.MiteVelUpdates = Boolean.Parse(strValue);
                        }
                        if (settingsReader.Name == ENABLE_SELF_UPDATE)
                        {
                            var attr = settingsReader[VAULE];
                            var strValue = attr ?? bool.FalseString;
                            returnObj.EnableSelfUpdate = Boolean.Parse(strValue);
                        }
                    }

                    fileStreamReader.Close();
                    settingsReader.Close();
                }
                catch { }
            }
            else
            {
                try
                {
                    // A missing user file falls back to the language defaults, which are also
                    // copied to the user path for later reads.
                    returnObj = this.GetDefaultSettingVaule(true);
                }
                catch { }
            }

            return returnObj;
        }

        /// <summary>
        /// 保存配置檔案
        /// </summary>
        /// <param name="setting"></param>
        private void SaveSettingToFile(SelfHealAPI.SelfHealConfigSettings setting, bool restore)
        {
            // Booleans are written as lowercase true and false, which Boolean.Parse and
            // Convert.ToBoolean both accept when reading.
            string fileName = string.Empty;
            string autoInstallUpdates = "false";
            string autoInstallOnlyCriticalUpdates = "false";
            string miteVelUpdate = "false";
            string EnableSelfUpdate = "false";
            if (setting.AutoInstallUpdates)
            {
                autoInstallUpdates = "true";
            }
            if (setting.AutoInstallOnlyCriticalUpdates)
            {
                autoInstallOnlyCriticalUpdates = "true";
            }
            if (setting.MiteVelUpdates)
            {
                miteVelUpdate = "true";
            }
            if (setting.EnableSelfUpdate)
            {
                EnableSelfUpdate = "true";
            }
            try
            {
                XMLWrapper settingsXML = new XMLWrapper();
                // A missing user file is written anew, with the four settings in their order.
                if (System.IO.File.Exists(this._configFile) ? settingsXML.LoadXmlFile(this._configFile) : settingsXML.LoadXml(String.Format("<Configuration><{0}><{1}/><{2}/><{3}/><{4}/></{0}></Configuration>",
                    SETTING_NODE_NAME, AUTO_INSTALL_UPDATES, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, MITEVEL_UPDATES, ENABLE_SELF_UPDATE)))
                {
                    // Values are assigned by position, not by name. The four children of the
                    // setting node must appear in the same order as the four setting constants in
                    // the new-file skeleton.
                    XMLWrapper child = settingsXML.FindChild(SETTING_NODE_NAME);
                    if (child != null)
                    {
                        // If the setting node has no children, nothing is changed but the file is
                        // still saved.
                        if (child.FirstChild2())
                        {
                            child = this.SetChildNodeVaule(child, autoInstallUpdates);
                            child = this.SetChildNodeVaule(child, autoInstallOnlyCriticalUpdates);
                            child = this.SetChildNodeVaule(child, miteVelUpdate);
                            child = this.SetChildNodeVaule(child, EnableSelfUpdate);
                        }
                    }
                    settingsXML.GetRoot2();
                    // Failures in loading, updating or saving are swallowed, so callers get no
                    // sign that a save did not happen.
                    settingsXML.SaveXml(this._configFile);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sets the value attribute on the current node unless value is empty, then returns the
        /// next sibling. A null node is passed through, so once the siblings run out the remaining
        /// calls do nothing.
        /// </summary>
        private XMLWrapper SetChildNodeVaule(XMLWrapper xml, string value)
        {
            if (xml != null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    xml.UpdateAttribute(VAULE, value);
                }

                xml = xml.NextSibling();
            }

            return xml;
        }

        /// <summary>
        /// Resolves localization support from the service locator when the import is not yet set,
        /// then returns its language path.
        /// </summary>
        private string GetLangregionPath()
        {
            if (null == this._localizationSupport)
            {
                this._localizationSupport = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }

            return this._localizationSupport.GetLangPath();
        }
        #endregion
    }
}

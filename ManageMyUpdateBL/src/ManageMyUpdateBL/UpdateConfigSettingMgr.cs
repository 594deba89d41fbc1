/*
 * Keeps four boolean update options in an XML file under program data and serves them through both
 * exported interfaces. Reads go through ParseConfigurationFile, which starts from built-in values
 * and overlays each element's value attribute; when the user file is absent,
 * GetDefaultSettingVaule seeds it from a language-specific default file and syncs the update
 * mechanism. In audit mode, reads and saves use the in-memory _configSettingTemp and never touch
 * the disk. Outside audit mode, a save first pushes three of the values to the update mechanism
 * and then rewrites the XML attributes by position. The self-heal members forward to the same
 * methods, so both consumers share one state.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel.Composition;
using MiteVel.Utilities;
using MiteVel.Utilities.KeyUtilities;
using ManageMyUpdateAPI;
using ManageMyUpdateAPI.UpdateAPI;
using MiteVel.Utilities.VCUtilities;
using ManageMyUpdateBL.UpdateMechanism;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Localization;
using SelfHealAPI;

namespace ManageMyUpdateBL
{
    /// <summary>
    /// Exported under both interfaces with a shared creation policy, so MEF composition hands one
    /// instance to both consumers and the audit-mode copy in _configSettingTemp is common to them.
    /// </summary>
    [Export(typeof(IUpdateConfigSettingManager)), Export(typeof(ISelfHealConfigSettingManager)), PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateConfigSettingMgr : IUpdateConfigSettingManager, ISelfHealConfigSettingManager
    {
        /// <summary>
        /// Relative path joined to the program-data path for the user file and to the language path
        /// for the default file; the backslash matters because GetDefaultSettingVaule cuts the user
        /// path at its last backslash to find the directory to create.
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = "Config\\UpdateSetting.config";

        /// <summary>
        /// Holds the last settings read from disk outside audit mode or passed to
        /// SaveConfigSetting; reads in audit mode leave it untouched.
        /// </summary>
        public UpdateConfigSettings ConfigSettings
        {
            get;
            set;
        }

        #region Key of Config

        /// <summary>
        /// Parent element whose children the save methods rewrite one after another.
        /// </summary>
        private const string SETTING_NODE_NAME = "SoftwareUpdateSetting";
        private const string AUTO_INSTALL_UPDATES = "AutoInstallUpdates";
        private const string AUTO_INSTALL_ONLY_CRITICAL_UPDATES = "AutoInstallOnlyCriticalUpdates";
        private const string MITEVEL_UPDATES = "MiteVelUpdates";
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";
        /// <summary>
        /// Attribute on each setting element that holds its "true" or "false" text.
        /// </summary>
        private const string VAULE = "value";
        #endregion

        
        /// <summary>
        /// Built once when the instance is constructed, from the program-data path at that moment.
        /// </summary>
        string _configFile = VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;
        /// <summary>
        /// Stays empty until a language path is found; while it is empty, File.Exists returns false
        /// and the built-in values are used.
        /// </summary>
        string _defaultConfigFile = String.Empty;
        private string _langregionPath = string.Empty;

        IUpdateMechanism _updateMgr = null;
        /// <summary>
        /// Audit-mode store; null until the first audit-mode read or save.
        /// </summary>
        private UpdateConfigSettings _configSettingTemp = null;

        /// <summary>
        /// Filled by MEF composition; GetLangregionPath falls back to ApplicationService when it
        /// was not composed.
        /// </summary>
        [Import]
        private ILocalizationSupport _localizationSupport;

        public UpdateConfigSettingMgr()
        {
            ConfigSettings = new UpdateConfigSettings();
        }

        #region IUpdateConfigSettingManager Members
        /// <summary>
        /// In audit mode the file is parsed only on the first call, and later calls copy the four
        /// values out of _configSettingTemp, so they reflect what SaveConfigSetting stored in audit
        /// mode. Outside audit mode each call re-reads the file and copies the four values into
        /// ConfigSettings as well.
        /// </summary>
        public UpdateConfigSettings GetConfigSetting()
        {
            UpdateConfigSettings setting = new UpdateConfigSettings();
            if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                if (_configSettingTemp == null)
                {
                    // This empty object is replaced at once by the parse result on the next line.
                    _configSettingTemp = new UpdateConfigSettings();
                    _configSettingTemp = ParseConfigurationFile();
                    setting.AutoInstallUpdates = this._configSettingTemp.AutoInstallUpdates;
                    setting.AutoInstallOnlyCriticalUpdates = this._configSettingTemp.AutoInstallOnlyCriticalUpdates;
                    setting.MiteVelUpdates = this._configSettingTemp.MiteVelUpdates;
                    setting.EnableSelfUpdate = this._configSettingTemp.EnableSelfUpdate;
                }
                else
                {
                    setting.AutoInstallUpdates = this._configSettingTemp.AutoInstallUpdates;
                    setting.AutoInstallOnlyCriticalUpdates = this._configSettingTemp.AutoInstallOnlyCriticalUpdates;
                    setting.MiteVelUpdates = this._configSettingTemp.MiteVelUpdates;
                    setting.EnableSelfUpdate = this._configSettingTemp.EnableSelfUpdate;
                }
            }
            else
            {
                setting = ParseConfigurationFile();
                ConfigSettings.AutoInstallUpdates = setting.AutoInstallUpdates;
                ConfigSettings.AutoInstallOnlyCriticalUpdates = setting.AutoInstallOnlyCriticalUpdates;
                ConfigSettings.MiteVelUpdates = setting.MiteVelUpdates;
                ConfigSettings.EnableSelfUpdate = setting.EnableSelfUpdate;
            }

            return setting;
        }

        /// <summary>
        /// ConfigSettings keeps the caller's object by reference, not a copy, so later changes the
        /// caller makes to it show through ConfigSettings.
        /// </summary>
        public void SaveConfigSetting(UpdateConfigSettings configSettings)
        {
            this.ConfigSettings = configSettings;
            // Audit mode neither writes the file nor calls the update mechanism; the values live
            // only in memory for this instance.
            if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                if (this._configSettingTemp == null)
                {
                    this._configSettingTemp = new UpdateConfigSettings();
                }
                this._configSettingTemp.AutoInstallUpdates = configSettings.AutoInstallUpdates;
                this._configSettingTemp.AutoInstallOnlyCriticalUpdates = configSettings.AutoInstallOnlyCriticalUpdates;
                this._configSettingTemp.MiteVelUpdates = configSettings.MiteVelUpdates;
                this._configSettingTemp.EnableSelfUpdate = configSettings.EnableSelfUpdate;
            }
            else
            {
                SaveSettingToFile(ConfigSettings);
            }
        }

        /// <summary>
        /// Passes copyFlag false, so the user file is neither created nor changed and nothing is
        /// saved; the caller must pass the result to SaveConfigSetting to apply it.
        /// </summary>
        public UpdateConfigSettings RestoreConfigSetting()
        {
            UpdateConfigSettings settings = GetDefaultSettingVaule(false);
            return settings;
        }
        #endregion

        //Get lang-region from controller
        private string GetLangregionPath()
        {
            // Lets the language lookup work even when this instance was created without MEF
            // composition.
            if (_localizationSupport == null)
            {
                _localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();

            }
            return _localizationSupport.GetLangPath();
        }

        /// <summary>
        /// Every setting starts at a built-in value (true, false, true, true), so an element
        /// missing from the file keeps it. An element without a value attribute reads as false:
        /// "False" from false.ToString() parses to false. If bool.Parse throws, the catch returns
        /// whatever was read up to that element.
        /// </summary>
        private UpdateConfigSettings ParseConfigurationFile()
        {
            UpdateConfigSettings settings = new UpdateConfigSettings();

            settings.AutoInstallUpdates = true;
            settings.AutoInstallOnlyCriticalUpdates = false;
            settings.MiteVelUpdates = true;
            settings.EnableSelfUpdate = true;

            if (true)
            {
                // When the user file is missing, GetDefaultSettingVaule(true) copies the default
                // file into place and calls back into this method, which then finds the file and
                // returns without recursing again.
                if (File.Exists(_configFile))
                {
                    try
                    {
                        StreamReader documentFile = new StreamReader(_configFile);
                        XmlReader reader = XmlReader.Create(documentFile);

                        while (reader.Read())
                        {
                            // Only start elements are checked, and names match at any depth
                            // without regard to the parent, so a later element with the same name
                            // overrides an earlier one.
                            if (reader.NodeType != XmlNodeType.Element) continue;
                            if (reader.Name == AUTO_INSTALL_UPDATES)
                            {
                                // bool.Parse ignores case, so "True", "true" and "False" are all
                                // accepted.
                                string altr = reader[VAULE] ?? false.ToString();
                                settings.AutoInstallUpdates = bool.Parse(altr);
                            }
                            if (reader.Name == AUTO_INSTALL_ONLY_CRITICAL_UPDATES)
                            {
                                string autoInstStatus = reader[VAULE] ?? false.ToString();

                                settings.AutoInstallOnlyCriticalUpdates = bool.Parse(autoInstStatus);
                            }
                            if (reader.Name == MITEVEL_UPDATES)
                            {
                                string mitevel = reader[VAULE] ?? false.ToString();

                                settings.MiteVelUpdates = bool.Parse(mitevel);
                            }
                            if (reader.Name == ENABLE_SELF_UPDATE)
                            {
                                string selfUp = reader[VAULE] ?? false.ToString();

                                settings.EnableSelfUpdate = bool.Parse(selfUp);
                            }
                        }
                        documentFile.Close();
                        reader.Close();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        // A missing default file yields the same built-in values as above, and no
                        // user file is created.
                        settings = GetDefaultSettingVaule(true);
                    }
                    catch
                    {
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Reads the four values from the language-specific default file; the language path is
        /// cached in _langregionPath after its first non-empty result. Convert.ToBoolean reads the
        /// first element of each name. When copyFlag is true and the user file does not exist, the
        /// default file is copied into place and its values are pushed to the update mechanism.
        /// </summary>
        private UpdateConfigSettings GetDefaultSettingVaule(bool copyFlag)
        {

            UpdateConfigSettings settings = new UpdateConfigSettings();

            settings.AutoInstallUpdates = true;
            settings.AutoInstallOnlyCriticalUpdates = false;
            settings.MiteVelUpdates = true;
            settings.EnableSelfUpdate = true;

            if (String.IsNullOrEmpty(_langregionPath))
            {
                _langregionPath = GetLangregionPath();
            }

            if (!string.IsNullOrEmpty(_langregionPath))
            {
                _defaultConfigFile = Path.Combine(_langregionPath, CONFIGURATION_FILE_NAME);
            }
            try
            {
                if (File.Exists(_defaultConfigFile))
                {
                    XmlDocument xmlDTTemp = new XmlDocument();
                    // With no resolver, Load fetches no external entities or DTDs referenced by
                    // the file.
                    xmlDTTemp.XmlResolver = null;
                    xmlDTTemp.Load(_defaultConfigFile);

                    XmlNodeList node1 = xmlDTTemp.GetElementsByTagName(AUTO_INSTALL_UPDATES);
                    if (node1 != null)
                    {
                        settings.AutoInstallUpdates = Convert.ToBoolean(node1[0].Attributes[VAULE].Value);
                    }

                    XmlNodeList node2 = xmlDTTemp.GetElementsByTagName(AUTO_INSTALL_ONLY_CRITICAL_UPDATES);
                    if (node2 != null)
                    {
                        settings.AutoInstallOnlyCriticalUpdates = Convert.ToBoolean(node2[0].Attributes[VAULE].Value);
                    }

                    XmlNodeList node3 = xmlDTTemp.GetElementsByTagName(MITEVEL_UPDATES);
                    if (node3 != null)
                    {
                        settings.MiteVelUpdates = Convert.ToBoolean(node3[0].Attributes[VAULE].Value);
                    }

                    XmlNodeList node4 = xmlDTTemp.GetElementsByTagName(ENABLE_SELF_UPDATE);
                    if (node4 != null)
                    {
                        settings.EnableSelfUpdate = Convert.ToBoolean(node4[0].Attributes[VAULE].Value);
                    }

                    // Only ParseConfigurationFile passes true, and the copy runs only when no user
                    // file exists, so an existing user file is never overwritten here.
                    if (copyFlag)
                    {

                        if (!File.Exists(_configFile))
                        {
                            // For example, a user path ending in "\Config\UpdateSetting.config"
                            // yields its "\Config" directory, which is created if needed so
                            // File.Copy can succeed.
                            string directoryPath = _configFile.Substring(0, _configFile.LastIndexOf("\\"));
                            //create dir if not exitst
                            if (!Directory.Exists(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }
                            File.Copy(_defaultConfigFile, _configFile);

                            //re-read again if file config of user not exitst
                            UpdateConfigSettings tmpSetting = ParseConfigurationFile();

                            // The freshly copied file is re-read and, outside audit mode, its
                            // values are sent to the update mechanism so both stores start out the
                            // same; the third update flag has no field in VUConfigSettingMgr and
                            // is not sent.
                            if (!MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
                            {
                                if (_updateMgr == null)
                                {
                                    // Created lazily and kept in the field, so SaveSettingToFile
                                    // reuses the same mechanism.
                                    _updateMgr = new VUpdateMechanism();
                                }

                                VUConfigSettingMgr vusSetting = new VUConfigSettingMgr();

                                vusSetting.PELVOVANAutoUpdate = tmpSetting.AutoInstallUpdates;
                                vusSetting.OnlyAutoUpdateCritical = tmpSetting.AutoInstallOnlyCriticalUpdates;
                                vusSetting.VSSU = tmpSetting.EnableSelfUpdate;

                                this._updateMgr.SaveConfigSetting(vusSetting);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return settings;
        }

        /// <summary>
        /// Maps the update mechanism's settings back into the user file, touching only a file that
        /// already exists and loads.
        /// </summary>
        private void SaveSettingFromVU(VUConfigSettingMgr setting)
        {
            string val_autoInstallUpdates = "false";
            string val_autoInstallOnlyCriticalUpdates = "false";
            string val_mitevelUpdates = "false";
            string val_enableSelfUpdate = "false";

            if (setting.PELVOVANAutoUpdate)
            {
                val_autoInstallUpdates = "true";
            }

            if (setting.OnlyAutoUpdateCritical)
            {
                val_autoInstallOnlyCriticalUpdates = "true";
            }

            // MiteVelUpdates is written from PELVOVANAutoUpdate because the engine settings carry no
            // separate field for care-tool updates.
            if (setting.PELVOVANAutoUpdate)
            {
                val_mitevelUpdates = "true";
            }

            if (setting.VSSU)
            {
                val_enableSelfUpdate = "true";
            }

            try
            {
                XMLWrapper xmlWrapper = new XMLWrapper();
                // Unlike SaveSettingToFile, a missing or unloadable file means nothing is written
                // at all.
                if (System.IO.File.Exists(_configFile) && xmlWrapper.LoadXmlFile(_configFile))
                {
                    XMLWrapper xmlSetting = xmlWrapper.FindChild(SETTING_NODE_NAME);
                    if (xmlSetting != null && xmlSetting.FirstChild2())
                    {
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_autoInstallUpdates);
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_autoInstallOnlyCriticalUpdates);
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_mitevelUpdates);
                        // Children are matched by position, not name: after FirstChild2 the four
                        // values land on the first four child nodes in document order, so the
                        // config file must list AutoInstallUpdates,
                        // AutoInstallOnlyCriticalUpdates, MiteVelUpdates and EnableSelfUpdate in
                        // that order or values go to the wrong keys.
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_enableSelfUpdate);
                    }
                    xmlWrapper.GetRoot2();
                    xmlWrapper.SaveXml(_configFile);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Turns each boolean into lowercase "true" or "false". The update mechanism is saved
        /// before the file, inside the same try, so an exception from the mechanism also stops the
        /// file write.
        /// </summary>
        private void SaveSettingToFile(UpdateConfigSettings setting)
        {
            string val_autoInstallUpdates = "false";
            string val_autoInstallOnlyCriticalUpdates = "false";
            string val_mitevelUpdates = "false";
            string val_enableSelfUpdate = "false";

            if (setting.AutoInstallUpdates)
            {
                val_autoInstallUpdates = "true";
            }

            if (setting.AutoInstallOnlyCriticalUpdates)
            {
                val_autoInstallOnlyCriticalUpdates = "true";
            }

            if (setting.MiteVelUpdates)
            {
                val_mitevelUpdates = "true";
            }

            if (setting.EnableSelfUpdate)
            {
                val_enableSelfUpdate = "true";
            }
            try
            {
                if (_updateMgr == null)
                {
                    _updateMgr = new VUpdateMechanism();
                }

                VUConfigSettingMgr vusSetting = new VUConfigSettingMgr();

                vusSetting.PELVOVANAutoUpdate = setting.AutoInstallUpdates;
                vusSetting.OnlyAutoUpdateCritical = setting.AutoInstallOnlyCriticalUpdates;
                vusSetting.VSSU = setting.EnableSelfUpdate;

                this._updateMgr.SaveConfigSetting(vusSetting);

                XMLWrapper xmlWrapper = new XMLWrapper();
                // A missing user file is written anew, with the four settings in their order.
                if (System.IO.File.Exists(_configFile) ? xmlWrapper.LoadXmlFile(_configFile) : xmlWrapper.LoadXml(String.Format("<Configuration><{0}><{1}/><{2}/><{3}/><{4}/></{0}></Configuration>",
                    SETTING_NODE_NAME, AUTO_INSTALL_UPDATES, AUTO_INSTALL_ONLY_CRITICAL_UPDATES, MITEVEL_UPDATES, ENABLE_SELF_UPDATE)))
                {
                    XMLWrapper xmlSetting = xmlWrapper.FindChild(SETTING_NODE_NAME);
                    if (xmlSetting != null && xmlSetting.FirstChild2())
                    {
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_autoInstallUpdates);
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_autoInstallOnlyCriticalUpdates);
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_mitevelUpdates);
                        xmlSetting = this.SetChildNodeVaule(xmlSetting, val_enableSelfUpdate);
                    }
                    xmlWrapper.GetRoot2();
                    xmlWrapper.SaveXml(_configFile);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the value attribute on the current child and returns its next sibling, which lets
        /// the save methods chain one call per setting. An empty value skips the write but still
        /// advances; a null wrapper comes back unchanged without a write.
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
        /// Outside audit mode, unsaved changes are discarded by re-reading the file through
        /// GetConfigSetting. In audit mode it returns a copy of the in-memory values, or a fresh
        /// UpdateConfigSettings when nothing has been read or saved yet.
        /// </summary>
        public UpdateConfigSettings Cancel()
        {
            UpdateConfigSettings setting = new UpdateConfigSettings();
            if (!MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
            {
                setting = this.GetConfigSetting();
            }
            else
            {
                if (this._configSettingTemp != null)
                {
                    setting.AutoInstallUpdates = this._configSettingTemp.AutoInstallUpdates;
                    setting.AutoInstallOnlyCriticalUpdates = this._configSettingTemp.AutoInstallOnlyCriticalUpdates;
                    setting.MiteVelUpdates = this._configSettingTemp.MiteVelUpdates;
                    setting.EnableSelfUpdate = this._configSettingTemp.EnableSelfUpdate;
                }
            }
            return setting;
        }

        #region ISelfHealConfigSettingManager Members
        // The self-heal plug-in's view of the same settings.
        SelfHealConfigSettings ISelfHealConfigSettingManager.GetConfigSetting()
        {
            // The object returned is the same UpdateConfigSettings, typed as
            // SelfHealConfigSettings.
            return GetConfigSetting();
        }

        void ISelfHealConfigSettingManager.SaveConfigSetting(SelfHealConfigSettings configSettings)
        {
            // An argument that already is an UpdateConfigSettings is passed on by reference; any
            // other SelfHealConfigSettings has its four values copied into a new one. A null
            // argument makes the initializer throw a NullReferenceException.
            SaveConfigSetting(configSettings as UpdateConfigSettings ?? new UpdateConfigSettings
            {
                AutoInstallUpdates = configSettings.AutoInstallUpdates,
                AutoInstallOnlyCriticalUpdates = configSettings.AutoInstallOnlyCriticalUpdates,
                MiteVelUpdates = configSettings.MiteVelUpdates,
                EnableSelfUpdate = configSettings.EnableSelfUpdate
            });
        }

        SelfHealConfigSettings ISelfHealConfigSettingManager.RestoreConfigSetting()
        {
            return RestoreConfigSetting();
        }

        SelfHealConfigSettings ISelfHealConfigSettingManager.Cancel()
        {
            return Cancel();
        }
        #endregion
    }
}

/*
 * Answers whether named features are enabled, using boolean flags stored in an encrypted
 * Configuration.xml under the localized language folder of the application base directory. The
 * first IsFeatureAvailable call that finds the cache empty decrypts the file into memory with
 * Aes.DecryptFile, streams the XML, and stores each element inside the first Features element as a
 * name-to-bool entry. The cache is a static dictionary, so all instances share it, and later calls
 * only look names up there. Names that are absent report false. The class is exported as a single
 * shared part for IConfigurationMgr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using MiteVelToolkit.APIs;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using System.Xml;

namespace CommonPluginBL
{
    [Export(typeof(IConfigurationMgr))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigurationMgr : IConfigurationMgr
    {
        private const string XML_ATTRIBUTE_VALUE = "Value";
        private const string CONFIGURATION_FILE_NAME = "Configuration.xml";
        private const string XML_ELEMENT_CONFIG_OPTION = "ConfigOptions";
        private const string XML_ELEMENT_FEATURES = "Features";

        /// <summary>
        /// Entries are only ever added, never removed, so once filled the cache holds for the
        /// process lifetime.
        /// </summary>
        private static readonly Dictionary<string, bool> _settings = new Dictionary<string, bool>();

        /// <summary>
        /// Returns the combined path only when the file exists there, otherwise null.
        /// </summary>
        private string LocateFeaturesXml()
        {
            ILocalizationSupport langSrt = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            string featuresXmlPath = AppDomain.CurrentDomain.BaseDirectory;
            featuresXmlPath = Path.Combine(featuresXmlPath, langSrt.GetLangPath());
            featuresXmlPath = Path.Combine(featuresXmlPath, CONFIGURATION_FILE_NAME);
            if (File.Exists(featuresXmlPath))
            {
                return featuresXmlPath;
            }

            return null;
        }

        private void FromXmlReader()
        {
            bool isInterestedFeaturesTag = false;

            string configFile = LocateFeaturesXml();
            // Configuration.xml is encrypted with Aes.
            MemoryStream ms = new MemoryStream(); 
            // Any decryption or parsing exception is swallowed, keeping whatever entries were
            // added before it.
            try
            {
                if (ms != null && Aes.DecryptFile(configFile, ref ms))
                {
                    StreamReader sr = new StreamReader(ms);

                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreComments = true;
                    settings.IgnoreWhitespace = true;

                    if (null != sr)
                    {
                        XmlReader XRconfigValues = XmlReader.Create(sr);
                        while (XRconfigValues.Read())
                        {
                            // Elements are stored only while the reader is between the Features
                            // start and end tags.
                            if (XRconfigValues.NodeType == XmlNodeType.Element && XRconfigValues.Name == XML_ELEMENT_FEATURES)
                            {
                                isInterestedFeaturesTag = true;
                            }
                            else if (XRconfigValues.NodeType == XmlNodeType.EndElement && XRconfigValues.Name == XML_ELEMENT_FEATURES)
                            {
                                isInterestedFeaturesTag = false;
                                // Only the first Features block is read; anything after it is
                                // ignored.
                                break; //our job is done. do not continue parsing remaining part of xml
                            }
                            else if (isInterestedFeaturesTag && XRconfigValues.NodeType == XmlNodeType.Element)
                            {
                                string name = XRconfigValues.Name;
                                // ReadInnerXml consumes the whole child element, so the next Read
                                // moves on to its sibling.
                                string value = XRconfigValues.ReadInnerXml();

                                // An empty element such as <Sync/> is skipped, so its name later
                                // reads as false.
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                                {
                                    // Only the exact text "true", in any letter case, enables a
                                    // feature; "1", "yes" or " true " with surrounding spaces all
                                    // become false.
                                    if (value.ToLowerInvariant() == "true")
                                    {
                                        // A duplicate element name makes Add throw, and the outer
                                        // catch then stops parsing at that point.
                                        _settings.Add(name, true);
                                    }
                                    else
                                    {
                                        _settings.Add(name, false);
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
            catch
            { }
            finally
            {
                // Runs on every path, so the decrypted buffer never outlives the parse.
                ms.Dispose();
                ms = null;
            }
        }

        /// <summary>
        /// Example: with &lt;Features&gt;&lt;Backup&gt;True&lt;/Backup&gt;&lt;/Features&gt;,
        /// "Backup" returns true and "Sync" returns false. If the file gives no entries, each call
        /// retries the decrypt and parse.
        /// </summary>
        public bool IsFeatureAvailable(string configName)
        {
            string keyName = configName;

            if (null == _settings || _settings.Count <= 0)
            {
                // The dictionary is created in its initializer, so in practice only the zero count
                // triggers the load.
                FromXmlReader();
            }

            if (!_settings.ContainsKey(keyName))
            {
                return false;
            }

            return _settings[keyName];
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.BaseClasses;

namespace MessagePL.ViewModel
{
    /// <summary>The notification settings page's view model: the settings its check boxes show.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageConfigViewModel : BaseViewModel
    {
        public MessageConfigSettingMgr _configSettingMgr = new MessageConfigSettingMgr();

        private MessageConfigSettings _configSettings;

        public MessageConfigViewModel()
        {
            _configSettings = _configSettingMgr.Cancel();
        }

        public MessageConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            set
            {
                _configSettings = value;
                OnPropertyChanged("ConfigSettings");
            }
        }
    }

    /// <summary>When the user wants to hear of new information.</summary>
    public class MessageConfigSettings
    {
        public bool NotifyNewInfoAtRegularIntervals { get; set; }

        public bool NotifyOnlyHighPriorityInformation { get; set; }

        /// <summary>Also while connected over a pay-as-you-go (metered) connection.</summary>
        public bool NotifyConnectedToPAYG { get; set; }
    }

    /// <summary>
    /// The notification settings in Config\NotificationSetting.config of the data folder, where the
    /// tray reads them to hand them to the update agent: one element per setting with a value
    /// attribute, in the section NotificationSetting.
    /// </summary>
    public class MessageConfigSettingMgr
    {
        private const string CONFIGURATION_FILE_NAME = @"Config\NotificationSetting.config";
        private const string SETTING_NODE_NAME = "NotificationSetting";
        private const string VALUE = "value";

        private static string ConfigFile
        {
            get { return VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME; }
        }

        /// <summary>Writes the settings the user chose.</summary>
        public void SaveConfigSetting(MessageConfigSettings settings)
        {
            var section = new XElement(SETTING_NODE_NAME,
                Setting("NotifyNewInfoAtRegularIntervals", settings.NotifyNewInfoAtRegularIntervals),
                Setting("NotifyOnlyHighPriorityInformation", settings.NotifyOnlyHighPriorityInformation),
                Setting("NotifyConnectedToPAYG", settings.NotifyConnectedToPAYG));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            new XDocument(new XElement("Configuration", section)).Save(ConfigFile);
        }

        /// <summary>The settings as the suite comes: regular notifications of all information.</summary>
        public MessageConfigSettings RestoreConfigSetting()
        {
            return new MessageConfigSettings { NotifyNewInfoAtRegularIntervals = true };
        }

        /// <summary>The settings as they were last saved (as the suite comes, when never).</summary>
        public MessageConfigSettings Cancel()
        {
            MessageConfigSettings settings = RestoreConfigSetting();
            try
            {
                XElement section = XDocument.Load(ConfigFile).Root.Element(SETTING_NODE_NAME);
                settings.NotifyNewInfoAtRegularIntervals = Read(section, "NotifyNewInfoAtRegularIntervals", settings.NotifyNewInfoAtRegularIntervals);
                settings.NotifyOnlyHighPriorityInformation = Read(section, "NotifyOnlyHighPriorityInformation", settings.NotifyOnlyHighPriorityInformation);
                settings.NotifyConnectedToPAYG = Read(section, "NotifyConnectedToPAYG", settings.NotifyConnectedToPAYG);
            }
            catch (Exception)
            {
                // Not saved yet, or not readable: the settings as the suite comes.
            }
            return settings;
        }

        private static XElement Setting(string name, bool value)
        {
            return new XElement(name, new XAttribute(VALUE, value ? "true" : "false"));
        }

        private static bool Read(XElement section, string name, bool defaultValue)
        {
            XElement setting = section.Element(name);
            bool value;
            return setting != null && bool.TryParse((string)setting.Attribute(VALUE), out value) ? value : defaultValue;
        }
    }
}

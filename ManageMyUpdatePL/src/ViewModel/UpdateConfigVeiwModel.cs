using MiteVelToolkit.Configuration;
using MiteVelToolkit.Localization;
using ManageMyUpdateAPI;
using System.ComponentModel;
using MiteVelToolkit.BaseClasses;
using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace ManageMyUpdatePL.ViewModel
{
     /// <summary>
    /// ConfigVeiwModel is use to store current settings value
    /// provide function to set and get config settings value 
    /// configSetting will be updated before query the value from UI
    /// </summary>
    [Export]
    public class UpdateConfigVeiwModel : INotifyPropertyChanged
    {
        #region export references
        //Referece on UpdateConfigSetting
        [Import]
        public IUpdateConfigSettingManager _configSettingMgr;
        #endregion
        //current config settings object
        private UpdateConfigSettings _configSettings;
        //Localization service instance
        private ILocalizationService _localizationService;

        /// <summary>
        /// Access to IConfig interface that allows the calling application to set the config settings
        /// </summary>
        public IConfig ConfigView { get; set; }

        /// <summary>
        /// Command run when the automatic install option is clicked
        /// </summary>
        public DelegateCommand EnableAutoUpdateCommand { get; set; }

        #region constructor
        /// <summary>
        /// This constructor is decorated with ImportingConstructorAttribute
        /// signifiying that MEF should use this constructor while creating this object
        /// </summary>
        [ImportingConstructor]
        public UpdateConfigVeiwModel(IUpdateConfigSettingManager manager,
            ILocalizationService localizationService)
        {
            _configSettingMgr = manager;
            // The settings object is fetched once here and kept until ConfigSettings is assigned.
            _configSettings = _configSettingMgr.GetConfigSetting();
            _localizationService = localizationService;
            EnableAutoUpdateCommand = new DelegateCommand(EnableAutoUpdateClicked);
        }

        private void EnableAutoUpdateClicked()
        {
            // Acts only when the setting is now off. Answering No turns it back on, so only Yes
            // leaves automatic install disabled.
            if (!this.ConfigSettings.AutoInstallUpdates)
            {
                DialogResult result2 = MessageBox.Show
                                                (GetL10nResource("ManageMyUpdate", "01.5.6_Message_1"),
                                                GetL10nResource("ManageMyUpdate", "02.00_Logo_A"),
                                                MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Asterisk);
                // Changing the flag inside the settings object raises no PropertyChanged from this
                // class. Any view update depends on the settings type itself.
                if (result2 == DialogResult.No)
                {
                    this.ConfigSettings.AutoInstallUpdates = true;
                }
            }
        }

        #endregion

        #region public access
        /// <summary>
        /// Property Member for current Config setting
        /// ConfigSetting shall be updated before query to view
        /// </summary>
        public UpdateConfigSettings ConfigSettings
        {
            get
            {
                return _configSettings;
            }
            set
            {
                // Notifies on every assignment, even when the same object is set again.
                _configSettings = value;
                // notified the view that the value has been changed
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ConfigSettings"));
            }
        }
        #endregion 

        /// <summary>
        /// Retrieve localized string 
        /// </summary>
        /// <param name="pluginname">plugin name</param>
        /// <param name="key">string key in the resource</param>
        /// <returns>localized string</returns>
        private string GetL10nResource(string pluginname, string key)
        {
            // A missing resource shows as its key in square brackets instead of null.
            var locstr = _localizationService.GetLocalizedResource(pluginname, key) ??
                        string.Format("[{0}]", key);
            return locstr.ToString();
        }

        /// <summary>
        /// Update UI when value changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

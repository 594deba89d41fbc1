/*
 * Exposes HDD configuration settings for binding, loading them once from the injected setting
 * manager at construction. Replacing ConfigSettings raises PropertyChanged so bound views refresh.
 * Changes made inside the existing settings object raise nothing here.
 */
using AdvancedToolsAPI;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace AdvancedToolsPL.ViewModel
{
    [Export]
    public class DiagnosticsConfigVeiwModel : INotifyPropertyChanged
    {
        private HDDConfigSettings _configSettings;
        private MiteVelToolkit.Localization.ILocalizationService _localizationService;
        public IHDDConfigSettingManager ConfigMgr { get; set; }
        [ImportingConstructor]
        public DiagnosticsConfigVeiwModel(IHDDConfigSettingManager manager, MiteVelToolkit.Localization.ILocalizationService service)
        {
            ConfigMgr = manager;
            // Settings are read once here; later changes held by the manager are not seen until
            // ConfigSettings is reassigned.
            _configSettings = ConfigMgr.GetConfigSetting();
            _localizationService = service;
        }
        public HDDConfigSettings ConfigSettings
        {
            get
            {
                return this._configSettings;
            }
            set
            {
                this._configSettings = value;
                // The handler is checked for null because the event has no subscribers until a
                // view binds to it.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ConfigSettings"));
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * View model exported through MEF; its importing constructor stores the setting manager and loads
 * the initial settings from GetConfigSetting. PropertyChanged is raised only when the
 * ConfigSettings property is replaced, not when values inside the settings object change.
 */
using MetricsAPI;
using System.ComponentModel;
using System.ComponentModel.Composition;
using MiteVelToolkit.Localization;

namespace MetricsPL.ViewModel
{
    [Export]
    public class MetricsConfigViewModel : INotifyPropertyChanged
    {
        private MetricsConfigSettings _configSettings ;
        public event PropertyChangedEventHandler PropertyChanged;

        [ImportingConstructor]
        public MetricsConfigViewModel(IMetricsConfigSettingManager manager)
        {
            ConfigSettingManager = manager;
            // This writes the field directly, so no PropertyChanged is raised for the first load.
            _configSettings = ConfigSettingManager.GetConfigSetting();            
        }

        public IMetricsConfigSettingManager ConfigSettingManager { get; set; }

        public MetricsConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            set {
                _configSettings = value;                
                // The null check skips raising when no handler is attached.
                if (this.PropertyChanged != null)            
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ConfigSettings"));                
            }
        }
    }
}

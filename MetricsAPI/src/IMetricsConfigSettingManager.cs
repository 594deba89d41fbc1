namespace MetricsAPI
{
    /// <summary>The settings of the Metrics page.</summary>
    public class MetricsConfigSettings
    {
        /// <summary>Whether the user lets the suite collect usage metrics.</summary>
        public bool EnableMetricsCollect { get; set; }
    }

    /// <summary>Reads and keeps the Metrics page's settings.</summary>
    public interface IMetricsConfigSettingManager
    {
        /// <summary>The settings as they are saved.</summary>
        MetricsConfigSettings GetConfigSetting();

        void SaveConfigSetting(MetricsConfigSettings configSettings);

        /// <summary>The defaults of the user's language, not yet saved.</summary>
        MetricsConfigSettings RestoreConfigSetting();

        /// <summary>The saved settings, to show again after the user's changes are dropped.</summary>
        MetricsConfigSettings Cancel();
    }
}

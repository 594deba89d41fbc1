namespace ManageMyUpdateAPI
{
	/// <summary>
	/// This interface is used by the host application to retrved the config setting values.
	/// </summary>
	public interface IUpdateConfigSettingManager
	{
		/// <summary>
		/// This function is used to get the current configuration setting.
		/// </summary>
		/// <returns>Current Configuration Settings</returns>
		UpdateConfigSettings GetConfigSetting();

		/// <summary>
		/// This function is used to save the configuration setting.
		/// </summary>
		/// <param name="configSettings">Configuration Settings</param>
		void SaveConfigSetting(UpdateConfigSettings configSettings);

		/// <summary>
		/// This function is used to restore the configuration setting to default values.
		/// </summary>
		/// <returns>Default configuration settings.</returns>
		UpdateConfigSettings RestoreConfigSetting();

		/// <summary>
		/// This function is used to restore the configuration setting to current values.
		/// </summary>
		/// <returns>Current configuration settings.</returns>
		UpdateConfigSettings Cancel();
	}
}

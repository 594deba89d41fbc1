using System;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// interface for setting document for hdd
    /// </summary>
    public interface IHDDConfigSettingManager
    {
        /// <summary>
        /// obtain the settings
        /// </summary>
        HDDConfigSettings GetConfigSetting();

        /// <summary>
        /// apply user's changes
        /// </summary>
        void SaveConfigSetting(HDDConfigSettings configSettings);

        /// <summary>
        /// restorer the settings, that's the settings before user changes.
        /// </summary>
        HDDConfigSettings RestoreConfigSetting();

        /// <summary>
        /// cancel all changes, restore each settings to the state before.
        /// </summary>
        HDDConfigSettings Cancel();


        /// <summary>
        /// config document changed event
        /// </summary>
        event EventHandler OnConfigChanged;

    }

    /// <summary>
    /// This parameterless delegate shares its name with System.EventHandler; inside this namespace
    /// the local one wins, so subscribers take no sender or args.
    /// </summary>
    public delegate void EventHandler();
}

namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// The feature switches of the installed edition, read from the language folder's
    /// Configuration.xml.
    /// </summary>
    public interface IConfigurationMgr
    {
        /// <summary>False for a feature the file doesn't name, or when the file can't be read.</summary>
        bool IsFeatureAvailable(string configName);
    }

    /// <summary>
    /// What the common plug-in asks before it records the first manual update: whether the suite
    /// came preinstalled and whether a manual version is there. No part in this repository
    /// exports it yet; the plug-in skips the record while none does.
    /// </summary>
    public interface IManualUpdateManager
    {
        bool IsPreinstall();
        bool IsManualVersionExist();
    }
}

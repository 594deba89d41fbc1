// Stand-in for the update agent's COM type library (VUAgentLib): the agent's object as the history
// reads it and the tray sets it. The object itself is created from the agent's COM class, which only
// a machine with the agent has; elsewhere creating it fails and the history goes on without the
// agent's entries, and the tray without pushing its settings.
namespace VUAgentLib
{
    public interface MiteVelObject : IMiteVelObject
    {
        /// <summary>The agent's update history: a root element with one element per update.</summary>
        void GetUpdateHistory(out string history);

        /// <summary>Sets one of the agent's switches, by its number (UpdateSettingType).</summary>
        void SetUpdateSetting(int settingType, bool value);
    }

    /// <summary>
    /// The numbers of the agent's switches, in the order the update plug-in (ManageMyUpdateBL) reads them:
    /// 0 automatic install, 1 only critical ones, 2 self update, 4 regular notifications, 5 only
    /// high-priority ones.
    /// </summary>
    public enum UpdateSettingType
    {
        AutoInstallUpdates = 0,
        AutoInstallOnlyCriticalUpdates = 1,
        EnableSelfUpdate = 2,
        NotifyNewInfoAtRegularIntervals = 4,
        NotifyOnlyHighPriorityInformation = 5
    }
}

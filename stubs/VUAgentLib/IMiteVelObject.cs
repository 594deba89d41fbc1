// Stand-in for the update agent's COM type library (VUAgentLib): the agent object's calls that the
// update plug-in (ManageMyUpdateBL) makes. Results are 0 on success and an HRESULT otherwise; lists of update
// IDs are joined with commas.
namespace VUAgentLib
{
    public interface IMiteVelObject
    {
        /// <summary>
        /// Lists what the agent offers. info has bit 1 for notifications, 2 for updates, 4 for new
        /// software, 8 for automatic updates; with vauOnly only the automatic updates are listed,
        /// in updateModuleIDs.
        /// </summary>
        int CheckForSoftwareUpdates(bool vauOnly, bool forceRefresh, out int info, out string updateModuleIDs, out string newSoftwareIDs, out string notificationIDs);

        /// <summary>An update's description: an element whose children are its fields.</summary>
        int GetSoftwareUpdateInfo(string updateID, string langRegion, out string info);

        int GetNotificationInfo(string notificationID, string langRegion, out string info);

        /// <summary>Downloads the updates in the background; the events tell how it goes.</summary>
        int DownloadSoftwareUpdates(string updateIDs, bool resume, int updateMethod);

        /// <summary>Installs the downloaded updates in the background; the events tell how it goes.</summary>
        int InstallUpdates(string updateIDs, int updateMethod);

        int AbortSoftwareUpdates();

        int CheckForResumeBrokenDownload(string updateIDs, out bool resume);

        int CheckForUpdateIsRunning(out bool running);

        /// <summary>One of the agent's switches, by its number (see UpdateSettingType).</summary>
        int GetUpdateSetting(int settingType, out bool value);

        int RestoreAllSettingDefaulValue();

        int GetAutoUpdateInterval(out int days);

        int GetSupportWebSiteURL(out string supportWebSiteURL, out string onlineHelpURL, out string modelSupportPageURL);

        int OpenManualUpdateDirectory(string updateID, out string directory);

        int ContinueProcessingAfterSuspend();

        int PowerStateChangeingToDC(bool installFailed);

        /// <summary>Tells the agent why the suite did not let an automatic download run.</summary>
        int VAUDownloadFailed(int reason, string updateIDs);
    }
}

/*
 * Defines what an update back end implements: finding available updates, downloading and
 * installing lists of them, aborting, and reading or saving its configuration, with each download
 * and install stage reported through events. The available-updates and update-info lookups each
 * exist twice, once for UpdateSoftwareItemContract lists and once for UpdateSoftwareItem lists, so
 * callers pick the overload that matches the list type they hold. Many queries hand back their
 * results through ref parameters instead of return values.
 */
using System.Collections.Generic;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateAPI.UpdateAPI
{
	public interface IUpdateMechanism
	{

		event DownloadUpdateStartEventHandler        OnDownloadUpdateStart;
		event DownloadProgressChangedEventHandler    OnDownloadProgressChanged;
		event DownloadNextUpdateEventHandler         OnDownloadNextUpdate;
		event DownloadFailedEventHandler             OnDownloadFailed;
		event DownloadCompletedEventHandler          OnDownloadCompleted;
		event InstallUpdateStartEventHandler         OnInstallUpdateStart;
		event InstallNextUpdateEventHandler          OnInstallNextUpdate;
		event InstallCompletedEventHandler           OnInstallCompleted;

		/// <summary>
		/// All four reboot and shutdown events share BaseForRebootingOrShutdownEventArgs, so a
		/// handler can tell them apart only by which event it subscribed to.
		/// </summary>
		event ContinueInstallingAfterRebootingEventHandler OnContinueInstallingAfterRebooting;
		event ContinueInstallingAfterShutdownEventHandler OnContinueInstallingAfterShutdown;
		event InstallCompleteAfterShutdownEventHandler OnInstallCompleteAfterShutdown;
		event InstallCompleteAfterRebootingEventHandler OnInstallCompleteAfterRebooting;
		//Method to get available updates.
		uint GetAvailableUpdates(bool checkVAUOnly, bool forceRefresh, ref List<UpdateSoftwareItemContract> listItem);
		/// <summary>
		/// Same check as the overload above, but it fills a list of the non-contract item type.
		/// </summary>
		uint GetAvailableUpdates(bool bCheckVAUOnly, bool bForceRefresh, ref List<UpdateSoftwareItem> listItem);

		bool AreUpdatesAvailable();

		//Method to download updates.
		void DownloadUpdates(List<UpdateSoftwareItemContract> updates, bool resume, int updateMethod);

		//Method to install updates.
		void InstallUpdates(List<UpdateSoftwareItemContract> updates, int updateMethod);

		//Method to Abort updates
		void AbortUpdates();

		//Method to Get automatic download interval for software component.
		int GetAutoUpdateInterval();

		//Method to Get SupportWebSite URL
		void GetSupportWebSiteURL(ref string supportWebSiteURL, ref string onlineHelpURL, ref string modelSupportPageURL);

		VUConfigSettingMgr GetConfigSetting();

		void SaveConfigSetting(VUConfigSettingMgr configSettings);

		VUConfigSettingMgr RestoreConfigSetting();

		void SetCurrentCultureName(string cultureName);

		void CheckForUpdateIsRunning(ref bool updating);

		void ContinueProcessingAfterSuspend();

		void PowerStateChangeingToDC(bool bInstallFailed);

		void OpenManualUpdateDirectory(string updateID, ref string updateDirectory);

		void CheckForResumeBrokenDownload(List<UpdateSoftwareItem> updates, ref bool resume);

		/// <summary>
		/// Takes the array by ref and also returns a string array, so results can come back through
		/// either path.
		/// </summary>
		string[] GetNotificationInfo(ref string[] strNotificaitonData);

		void GetSoftwareUpdateInfo(string epidList, ref List<UpdateSoftwareItemContract> listItem);
		void GetSoftwareUpdateInfo(string epidList, ref List<UpdateSoftwareItem> listItem);

		void UnRegistryEvent();
	}
}

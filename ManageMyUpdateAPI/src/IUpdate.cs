/*
 * Defines the in-process update API a host uses to check for updates, run, abort or query them,
 * install single items, and restart or shut down the computer, with notifications coming from the
 * inherited IUpdateEvents. The longer calls take an Action<Boolean> callback for completion rather
 * than returning a result.
 */
using System;
using System.Collections.Generic;
using ManageMyUpdateAPI.DataContract;
using MiteVelToolkit.APIs.PELVOVANUpdate;

namespace ManageMyUpdateAPI
{
	public interface IUpdate : IUpdateEvents
	{
		void GetAvailableUpdates(Action<Boolean> CheckUpdateComplete);
		void CheckAndRefreshAvailableUpdates(Action<Boolean> onComplete);
		Boolean AreUpdatesAvailable();
		/// <summary>
		/// updates is ref, so an implementation can replace the caller's list reference.
		/// </summary>
		void ExecuteUpdates(ref List<UpdateSoftwareItem> updates, Action<Boolean> onUpdateComplete);
		void AbortUpdates(Action<Boolean> onAbortComplete);
		void GetUpdatesInProgress(ref List<UpdateSoftwareItem> updateInProgress, Action<Boolean> CheckUpdateComplete);

		void InstallSoftwareItemAsync(ref UpdateSoftwareItem softwareItem, Action<Boolean> CheckInstallComplete);

		void RestartComputer();

		void ShutdownComputer();

		void RestartOrShutdownLater();

		List<UpdateSoftwareItem> UpdateSoftware { get; }

		List<UpdateSoftwareItem> SoftwareOriginal { get; }

		SelfUpdateStatus GetSelfUpdate { get; }

		void DownloadAndInstallSelfUpdate();

		Boolean IsUpdateAlreadyRunning { get; }

		Boolean RestartLaterPrompt { get; }
		
		void ShowRebootOrShutdownDlg();
	}
}

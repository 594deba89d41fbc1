/*
 * Declares the WCF operations the UI calls on the admin service to start, resume, abort and query
 * software updates, and to run self-update and check VSSU. Update lists travel as
 * UpdateSoftwareItemContract, the serializable form of an item, and UpdateSoftware is published as
 * separate get and set operations.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateAPI.CrossProcessCommunication
{
	/// <summary>
	/// This interface defines the contract between VCAdmin Service and UI.
	/// </summary>
	[ServiceContract]
	public interface IUpdateVCAdminServiceContract
	{
		[OperationContract]
		void ResumeUpdateASoftware(List<UpdateSoftwareItemContract> updates);

		[OperationContract]
		void UpdateAllSoftware(List<UpdateSoftwareItemContract> updates);

		[OperationContract]
		void AbortUpdates(Boolean abortByUser);

		List<UpdateSoftwareItemContract> UpdateSoftware
		{
			[OperationContract]
			set;
			[OperationContract]
			get;
		}

		/// <summary>
		/// All three lists are ref, so WCF carries each one back after the call, which lets the
		/// service fill them in addition to returning the Boolean.
		/// </summary>
		[OperationContract]
		Boolean GetUpdatesInProgress(ref List<UpdateSoftwareItemContract> updateInProgress,ref List<string> selfhealSoftwareList,ref List<string> vuSoftwareList);

		[OperationContract]
		void GetProgressBarPercent();

		[OperationContract]
		void DownloadAndInstallSelfUpdate();

		[OperationContract]
		void AutoUpdateSoftwares();

		[OperationContract]
		void ContinueProcessingAfterSuspend();

		[OperationContract]
		void ManualUpateASoftware(List<UpdateSoftwareItemContract> updates,Boolean manualUpdate);

		[OperationContract]
		void SetAvaliableUpdateList(List<string> selfhealList,List<string> VUList);

		[OperationContract]
		void CreateConnectionPoint(Boolean isRolling);

		[OperationContract]
		Boolean IsUpdateRunning();

		[OperationContract]
		Boolean VSSUIsRunning();
	}
}

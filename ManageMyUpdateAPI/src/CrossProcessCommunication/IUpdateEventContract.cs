/*
 * Declares the WCF operations one side of the admin-service/UI link calls on the other to report
 * update events and results, and to fetch the software list. No operation sets IsOneWay, so each
 * call waits for the receiving side to reply before it returns.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateAPI.CrossProcessCommunication
{
#region InterProcess Communication
	/// <summary>
	/// This interface defines the callback contract between VCAdmin Service and UI.
	/// </summary>
	[ServiceContract]
	public interface IUpdateEventContract
	{
		[OperationContract]
		int NotifyPowerCordNotPluginEvent();

		[OperationContract]
		void NotifyRebootOrShutdownEvent(RestartShutDown operation);

		[OperationContract]
		void NotifySelfhealCompleteEvent();

		[OperationContract]
		void NotifyUpdateCompleteEvent(bool updateSucceed);

		[OperationContract]
		void NotifyUpdateErrorEvent(uint error);

		[OperationContract]
		void NotifyUIAfterInstallCompleted(
			String updtedSuccessfulList,
			String updatedFailedList);

		/// <summary>
		/// The list is passed by ref, so WCF sends it to the callee and then replaces the caller's
		/// list with the one sent back.
		/// </summary>
		[OperationContract]
		void GetSoftwareList(ref List<UpdateSoftwareItemContract> updates);

		[OperationContract]
		void NotifyUIRestartOrShutdownLater();

		[OperationContract]
		void ChangeUpdateBtnStateWhileVSSU(Boolean disable);
	}
#endregion
}

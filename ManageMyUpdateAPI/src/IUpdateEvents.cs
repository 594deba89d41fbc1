using MiteVelToolkit.APIs.PELVOVANUpdate;

namespace ManageMyUpdateAPI
{
	/// <summary>
	/// This interface is the main interface for ManageMyUpdateAPI which provides functionalities to Veriafy, check, install of software
	/// </summary>
	public interface IUpdateEvents
	{
		/// <summary>
		/// Mixes delegates from this assembly with ones from the referenced PELVOVANUpdate namespace;
		/// changing either side changes this contract.
		/// </summary>
		event CheckUpdateSoftwareListsEventHandler CheckUpdateSoftwareListsEvent;
		event InternetConnectionEventHandler OnInternetConnectionEvent;
		event DownloadProgressEventHandler OnDownloadProgressEvent;
		event DownloadRemainingTimeEventHandler OnDownloadRemainingTimeEvent;
		event UpdateErrorEventHandler OnUpdateErrorEvent;
		event UpdateSuccessedEventHandler OnUpdateSuccessedEvent;
		event NotifyShutdownRestartedNeededEventHandler OnNotifyShutdownRestartedNeededEvent;
		event NotifyConnectedToPaygNetworkEventHandler OnNotifyConnectedToPaygNetworkEvent;
		event NotifyImportantInfoAlertEventHandler OnNotifyImportantInfoAlertEvent;
		event NotifyPlugInPowerCordEventHandler OnNotifyPlugInPowerCordEvent;
		event NotifyHDDSpaceNotEnoughEventHandler OnNotifyHDDSpaceNotEnoughEvent;
		/// <summary>
		/// These last members end in "EventHandler" rather than "Event"; subscribers must use those
		/// exact names.
		/// </summary>
		event NotifyVUBusyEventHandler OnNotifyVUBusyEventHandler;
		event NotifyWindowsUpdateBusyEventHandler OnNotifyWindowsUpdateBusyEventHandler;
		event NotifyResumeUpdateEventHandler OnNotifyResumeUpdateEventHandler;
		event NotifySelfUpdateEventHandler OnNotifySelfUpdateEventHandler;
		/// <summary>
		/// Pairs with ChangeUpdateBtnStateWhileVSSU on the callback contract, letting the UI
		/// disable its update button.
		/// </summary>
		event ChangeUpdateBtnStateWhileVSSUEventHandler OnChangeUpdateBtnStateWhileVSSUEventHandler;
	}
}

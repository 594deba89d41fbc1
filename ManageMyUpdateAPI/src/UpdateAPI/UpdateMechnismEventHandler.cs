/*
 * Declares the delegate types for the events IUpdateMechanism raises while downloading and
 * installing updates; each takes the sender and an argument type suited to its stage.
 */
using ManageMyUpdateAPI.DataContract;

namespace ManageMyUpdateAPI.UpdateAPI
{
	/// <summary>
	/// The start, next-update and completed download delegates share BaseEventArgs, so a single
	/// handler method can serve all three.
	/// </summary>
	public delegate void DownloadUpdateStartEventHandler(object sender, BaseEventArgs e);

	public delegate void DownloadProgressChangedEventHandler(object sender, ProcessChangedEventArgs e);

	public delegate void DownloadNextUpdateEventHandler(object sender, BaseEventArgs e);

	/// <summary>
	/// Failures get their own DownloadErrorEventArgs rather than the base arguments.
	/// </summary>
	public delegate void DownloadFailedEventHandler(object sender,DownloadErrorEventArgs e);

	public delegate void DownloadCompletedEventHandler(object sender, BaseEventArgs e);

	public delegate void InstallUpdateStartEventHandler(object sender, InstallUpdateEventArgs e);

	public delegate void InstallNextUpdateEventHandler(object sender, InstallUpdateEventArgs e);

	public delegate void InstallCompletedEventHandler(object sender, InstallCompleteEventArgs e);

	/// <summary>
	/// The four reboot and shutdown delegates share one argument type and differ only in name.
	/// </summary>
	public delegate void ContinueInstallingAfterRebootingEventHandler(object sender, BaseForRebootingOrShutdownEventArgs e);

	public delegate void ContinueInstallingAfterShutdownEventHandler(object sender, BaseForRebootingOrShutdownEventArgs e);

	public delegate void InstallCompleteAfterShutdownEventHandler(object sender, BaseForRebootingOrShutdownEventArgs e);

	public delegate void InstallCompleteAfterRebootingEventHandler(object sender, BaseForRebootingOrShutdownEventArgs e);
}

/*
 * Declares the delegates for the notifications the update API raises to its host. Several of them
 * take plain EventArgs and carry no data, so a handler learns only that the event happened; the
 * others carry an argument type specific to the event.
 */
using System;

namespace ManageMyUpdateAPI
{
	public delegate void DownloadProgressEventHandler(object sender, DownloadPercentageEventArgs e);

	/// <summary>
	/// Uses plain EventArgs, so the remaining time itself is not part of the event.
	/// </summary>
	public delegate void DownloadRemainingTimeEventHandler(object sender, EventArgs e);

	public delegate void DownloadStartedEventHandler(object sender, EventArgs e);

	public delegate void InternetConnectionEventHandler(object sender, EventArgs e);

	public delegate void NotifyConnectedToPaygNetworkEventHandler(object sender, NotifyConnectedToPaygNetworkEventArgs e);

	public delegate void NotifyHDDSpaceNotEnoughEventHandler(object sender, EventArgs e);

	public delegate void NotifyImportantInfoAlertEventHandler(object sender, EventArgs e);

	public delegate void NotifyPlugInPowerCordEventHandler(object sender, PlugInPowerCordEventEventArgs e);

	public delegate void NotifyResumeUpdateEventHandler(object sender, NotifyResumeUpdateEventArgs e);

	public delegate void NotifySelfUpdateEventHandler(object sender, NotifySelfUpdateEventArgs e);

	public delegate void NotifyShutdownRestartedNeededEventHandler(object sender, ShutdownRestartedNeededEventArgs e);

	public delegate void NotifyVUBusyEventHandler(object sender, EventArgs e);

	public delegate void NotifyWindowsUpdateBusyEventHandler(object sender, EventArgs e);
}

namespace ManageMyUpdateAPI
{
    /// <summary>
    /// The States of the Update Software Item.
    /// </summary>
	#region Update_Software_States
	public enum SoftwareUpdateState
	{
        /// <summary>
        /// When available for update.
        /// </summary>
		Available,
        /// <summary>
        /// When in update queue.
        /// </summary>
        Queued,
        /// <summary>
        /// When being downloaded.
        /// </summary>
        Downloading,
        /// <summary>
        /// When download complete but not installed.
        /// </summary>
        Pending,
        /// <summary>
        /// When Download Complete but still to be Verified and Installed.
        /// </summary>
        Downloaded,
        /// <summary>
        /// When being installed.
        /// </summary>
        Installing,
        /// <summary>
        /// When being verified after install.
        /// </summary>
        Validating,
        /// <summary>
        /// After complete install.
        /// </summary>
        Installed,
        /// <summary>
        /// Install failed.
        /// </summary>
        Failed,

        // The same states under the names the status services, the list merge and the pages use.
        NoAction = Available,
        CompatibleNotDownloaded = Available,
        WAITING = Queued,
        DOWNLOADING = Downloading,
        SELFHEAL_DOWNLOADING = Downloading,
        DownloadCompleted = Downloaded,
        CompatibleDownloaded = Downloaded,
        INSTALLING = Installing,
        VERIFYING = Validating,
        CompatibleInstalled = Installed,
        Error = Failed,

        /// <summary>
        /// No longer offered by the last check.
        /// </summary>
        ExpiredUpdate,
        Incompatible,
        PENDING_REBOOT,
        RestartRequired,
        UnInstallable,
        CompatibleManagedByClientToInstall,
        CompatibleManagedByClientToDownload
	}
	#endregion
}

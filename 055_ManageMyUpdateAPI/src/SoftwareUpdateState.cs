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
        Failed
	}
	#endregion
}

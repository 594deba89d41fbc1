namespace ManageMyUpdateAPI.UpdateAPI
{
	/// <summary>
	/// Checks for various things that would prevent a VAU Check/Download/Install
	/// </summary>
	public enum VAUCheckErrorType
	{
		/// <summary>
		/// NONE means nothing blocks the check; each other value names a single blocking condition.
		/// </summary>
		NONE,
		VET_HDDSPACENOTENOUGH,
		VET_NONETWORKCONNECT,
		VET_CONNECTPAYG,
		VET_DCPOWERSTATE,
		VET_WINDOWSUPDATEBUSY
	}
}

namespace ManageMyUpdateAPI
{
	public enum SoftwarePriorityType
	{
		/// <summary>
		/// Normal is the default value.
		/// </summary>
		Normal,
		Critical,

		// The same two under the names the update mechanisms use.
		NONE = Normal,
		None = Normal,
		Optional = Normal,
		HIGH = Critical,
		CriticalUpdates = Critical
	}
}

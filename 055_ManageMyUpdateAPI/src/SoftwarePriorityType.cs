namespace ManageMyUpdateAPI
{
	public enum SoftwarePriorityType
	{
		/// <summary>
		/// Normal is the default value.
		/// </summary>
		Normal,
		Critical
	}
}

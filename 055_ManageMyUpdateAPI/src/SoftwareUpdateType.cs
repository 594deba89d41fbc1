namespace ManageMyUpdateAPI
{
	public enum SoftwareUpdateType
	{
		Updates,
		/// <summary>
		/// Updates is the default value.
		/// </summary>
		AtoNose
	}
}

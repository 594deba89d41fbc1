namespace ManageMyUpdateAPI
{
	public enum SoftwareUpdateGroup
	{
		NewSoftwareManual,
		NewSoftwareAutomatic,
		UpdateManual,
		UpdateAutomatic,
		/// <summary>
		/// None comes last, so it is not the default value; an unset field reads as
		/// NewSoftwareManual.
		/// </summary>
		None
	}
}

namespace ManageMyUpdateAPI
{
	public enum SoftwareUpdateGroup
	{
		NewSoftwareManual,
		NEW_OPTIONAL_UPDATES = NewSoftwareManual,
		NewSoftwareAutomatic,
		NEW_CRITICAL_UPDATES = NewSoftwareAutomatic,
		UpdateManual,
		OPTIONAL_UPDATES = UpdateManual,
		UpdateAutomatic,
		CRITICAL_UPDATES = UpdateAutomatic,
		/// <summary>
		/// None is not the default value; an unset field reads as NewSoftwareManual.
		/// </summary>
		None,

		/// <summary>The self-heal patches.</summary>
		SelfHeal,
		Other = SelfHeal,
		OTHER = SelfHeal,

		/// <summary>The update page's sections by kind of software.</summary>
		OS_UPDATE,
		FIRMWARE,
		DRIVERS,
		Drivers = DRIVERS,
		APPLICATIONS
	}
}

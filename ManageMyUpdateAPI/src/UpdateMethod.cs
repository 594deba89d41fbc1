namespace ManageMyUpdateAPI
{
	public enum UpdateMethod
	{
		/// <summary>
		/// Manual is the default value; IUpdateMechanism takes the update method as an int.
		/// </summary>
		Manual,
		Auto,

		// Updates found by a check the user runs are ONLINE; those of the automatic check OFFLINE.
		ONLINE = Manual,
		OnlineUpdate = Manual,
		OFFLINE = Auto
	}
}

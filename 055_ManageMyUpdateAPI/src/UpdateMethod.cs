namespace ManageMyUpdateAPI
{
	public enum UpdateMethod
	{
		/// <summary>
		/// Manual is the default value; IUpdateMechanism takes the update method as an int.
		/// </summary>
		Manual,
		Auto
	}
}

namespace ManageMyUpdateAPI
{
	public enum RestartShutDown
	{
		/// <summary>
		/// None is the default value, meaning no restart or shutdown is requested.
		/// </summary>
		None,
		Restart,
		ShutDown
	}
}

namespace ManageMyUpdateAPI
{
	public enum RestartShutDown
	{
		/// <summary>
		/// None is the default value, meaning no restart or shutdown is requested.
		/// </summary>
		None,
		Restart,
		ShutDown,

		// The same three under the names the update mechanisms, the install queue and the pages use;
		// Restart_AutoInstall is shown with the shutdown heading.
		NONE = None,
		RESTART = Restart,
		NeedRestart = Restart,
		SHUT_DOWN = ShutDown,
		NeedShutdown = ShutDown,
		ShutdownSystem = ShutDown,
		Restart_AutoInstall = ShutDown
	}
}

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// None = 0 is the default, so arguments that are never set ask for no action. ShutDown takes
    /// the value 2.
    /// </summary>
    public enum RestartShutDown
    {
        None = 0,
        Restart = 1,
        ShutDown,
        Shutdown = ShutDown,

        /// <summary>A restart that an installation waits for to go on.</summary>
        Restart_ContinueToInstall,
    }
}

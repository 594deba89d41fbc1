namespace NetworkDiagnosticsBL.Entities
{
    /// <summary>
    /// A service's start mode. The values index ServiceOperation.StartupTypeName, so the order
    /// stays Automatic, Manual, Disabled.
    /// </summary>
    public enum ServiceStartupType
    {
        Automatic = 0,
        Manual = 1,
        Disabled = 2
    }
}

namespace MiteVelToolkit
{
    /// <summary>The state the tray icon shows.</summary>
    public enum SystemStateIcon
    {
        Idle,
        IDLE = Idle,
        NORMAL,
        NoSystemIssues,
        WARNING,
        BADHEALTH,
        UPDATE,
        UpdatesAreAvailable,
        REPAIR,
        RESTORE,
        USERCARE,
        MAINTENANCE,
        PerformanceIssuesAreDetected,
        SecurityIssuesAreDetected,
        SystemSettingsHaveChanged,
        BadConfiguration,
        BadSecurity,
        BadSettings,
        BatteryBad,
        WarrantyExpired,
        SeagateTool
    }
}

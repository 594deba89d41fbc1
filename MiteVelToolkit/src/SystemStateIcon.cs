namespace MiteVelToolkit
{
    /// <summary>
    /// The state the tray icon shows. The toast view picks the icon by the upper-case names; the
    /// tray picks the page a click opens by the Bad* names and WarrantyExpired. The older tray's
    /// (028) names are aliases of the states that open the same page.
    /// </summary>
    public enum SystemStateIcon
    {
        Idle,
        IDLE = Idle,
        NORMAL,
        NoSystemIssues = NORMAL,
        WARNING,
        BADHEALTH,
        UPDATE,
        REPAIR,
        RESTORE,
        USERCARE,
        MAINTENANCE,
        BadConfiguration,
        PerformanceIssuesAreDetected = BadConfiguration,
        BadSecurity,
        SecurityIssuesAreDetected = BadSecurity,
        BadSettings,
        SystemSettingsHaveChanged = BadSettings,
        BatteryBad,
        WarrantyExpired,
        UpdatesAreAvailable = WarrantyExpired,
        SeagateTool
    }
}

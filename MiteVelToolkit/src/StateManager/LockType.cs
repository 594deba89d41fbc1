namespace MiteVelToolkit.StateManager
{
    /// <summary>
    /// The kinds of work that hold the application state while they run. None never locks.
    /// </summary>
    public enum LockType
    {
        None = 0,
        Unlocked = None,
        Locked,
        Background,
        QueueCommand,
        Navigation,
        Open,
        Action,
        Task,
        Memory,
        Program,
        SelfHeal,
        SharedMediaFunctions,
        UserAccessControl,
        HardwareDiagnostic,
        HardwareDiagnosticLock = HardwareDiagnostic,
        Exclusive,
        Critical
    }
}

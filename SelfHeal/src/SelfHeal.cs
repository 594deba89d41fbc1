namespace SelfHeal
{
    public enum Priority
    {
        None,
        Normal,
        Critical,

        /// <summary>Every patch, whatever its priority, as the launchers and the installer ask.</summary>
        All,
        NonCritical = All,
    }

    /// <summary>
    /// Undefined is 0, so a default StatusTag means no status has been set.
    /// </summary>
    public enum StatusTag
    {
        Undefined,
        InProgress,
        StatusUpdating = InProgress,
        Completed,
        StatusFinished = Completed,
        Canceled,
        Error,
        Timeout
    }
}

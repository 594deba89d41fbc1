namespace SelfHeal
{
    public enum Priority
    {
        None,
        Normal,
        Critical,
    }

    /// <summary>
    /// Undefined is 0, so a default StatusTag means no status has been set.
    /// </summary>
    public enum StatusTag
    {
        Undefined,
        InProgress,
        Completed,
        Canceled,
        Error,
        Timeout
    }
}

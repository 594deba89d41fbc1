namespace MiteVelToolkit.Logger
{
    /// <summary>How much a log entry matters.</summary>
    public enum Priority
    {
        None,
        Low,
        Medium,
        High,
        Info = Low,
        HIGH = High,
        Critical
    }
}

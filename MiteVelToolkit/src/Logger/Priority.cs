namespace MiteVelToolkit.Logger
{
    /// <summary>How much a log entry matters.</summary>
    public enum Priority
    {
        None,
        Low,
        Medium,
        High,
        HIGH = High,
        Critical
    }
}

namespace MiteVelToolkit.Logger
{
    /// <summary>What kind of entry a log line is. Several parts use other names for the same kind.</summary>
    public enum Category
    {
        Debug,
        Information,
        Info = Information,
        General = Information,
        Initialization,
        Warn,
        Error,
        Exception,
        EXCEPTION = Exception,
        Fatal
    }
}

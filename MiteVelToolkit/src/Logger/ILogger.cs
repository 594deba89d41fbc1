namespace MiteVelToolkit.Logger
{
    /// <summary>
    /// The log every part of a process writes to.
    /// </summary>
    public interface ILogger
    {
        void Log(string message, Category category, Priority priority);

        /// <summary>Names the file this process logs to (e.g. "VCWebServer.log").</summary>
        void SetLogName(string logName);
    }
}

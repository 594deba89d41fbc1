/*
 * Logs through whichever ILogger the application service returns at call time; when none is
 * registered, the message is dropped.
 */
using MiteVelToolkit.Logger;

namespace MetricsPL
{
    public static class Utilities
    {
        /// <summary>Writes "source: message" to the program's log, as information.</summary>
        public static void LogInformation(string source, string message)
        {
            ILogger logger = ApplicationService.GetInstanceOf<ILogger>();
            if (logger != null)
            {
                logger.Log(source + ": " + message, Category.Info, Priority.Low);
            }
        }
    }
}

/*
 * Event data telling handlers which RestartShutDown action an operation needs.
 */
namespace ManageMySoftwareAPI
{
    public class ShutdownRestartedNeededEventArgs : PropertyChangedArgs
    {
        public RestartShutDown RestartOrShutDown { get; set; }
    }
}

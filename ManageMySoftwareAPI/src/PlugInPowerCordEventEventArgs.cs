/*
 * Event data with an integer Result, raised through NotifyPlugInPowerCordEventHandler.
 */
namespace ManageMySoftwareAPI
{
    public class PlugInPowerCordEventEventArgs : PropertyChangedArgs
    {
        public int Result { get; set; }
    }
}

/*
 * Event data with an integer Result, raised through NotifyConnectedToPaygNetworkEventHandler.
 */
namespace ManageMySoftwareAPI
{
    public class NotifyConnectedToPaygNetworkEventArgs : PropertyChangedArgs
    {
        public int Result { get; set; }
    }
}

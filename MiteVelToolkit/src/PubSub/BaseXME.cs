namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// The base of every message sent through CrossModuleCommunication. EventTarget names the
    /// receiver a message or a question is meant for.
    /// </summary>
    public class BaseXME
    {
        public string EventTarget { get; set; }
    }
}

namespace MiteVelToolkit.PubSub
{
    /// <summary>Asks for a status check of the machine (EventTarget "-manualcheck").</summary>
    public class StatusCheckXME : BaseXME
    {
    }

    /// <summary>
    /// Asks one-click care to tune the system up; EventPublisher names who asked, Options the tools
    /// to run (None: the ones the tune-up settings choose).
    /// </summary>
    public class SystemTuneupXME : BaseXME
    {
        public string EventPublisher { get; set; }
        public Tuneup Options { get; set; }
    }

    /// <summary>The tools a tune-up runs.</summary>
    public enum Tuneup
    {
        None
    }

    /// <summary>Asks the self-heal plug-in to run (EventTarget "-launchSefHeal").</summary>
    public class SolveSelfHealXME : BaseXME
    {
        public INavigationManager NavigationManager { get; set; }
    }
}

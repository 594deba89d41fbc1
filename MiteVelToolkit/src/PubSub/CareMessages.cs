namespace MiteVelToolkit.PubSub
{
    /// <summary>Asks for a status check of the machine (EventTarget "-manualcheck").</summary>
    public class StatusCheckXME : BaseXME
    {
    }

    /// <summary>Asks one-click care to tune the system up; EventPublisher names who asked.</summary>
    public class SystemTuneupXME : BaseXME
    {
        public string EventPublisher { get; set; }
    }

    /// <summary>Asks the self-heal plug-in to run (EventTarget "-launchSefHeal").</summary>
    public class SolveSelfHealXME : BaseXME
    {
        public INavigationManager NavigationManager { get; set; }
    }
}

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

    /// <summary>
    /// The tools a tune-up runs: the first three are the bits of the tune-up setting SystemTuneupOptions,
    /// the disk defragmenter is a setting of its own.
    /// </summary>
    [System.Flags]
    public enum Tuneup
    {
        None = 0,
        HardDiskCleaner = 1,
        RegistryCleaner = 2,
        RegistryDefragmenter = 4,
        HardDiskDefragmenter = 8
    }

    /// <summary>Asks the self-heal plug-in to run (EventTarget "-launchSefHeal").</summary>
    public class SolveSelfHealXME : BaseXME
    {
        public INavigationManager NavigationManager { get; set; }
    }
}

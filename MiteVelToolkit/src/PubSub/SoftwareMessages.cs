namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// Asks the update plug-in about the product's own update: EventTarget "SelfUpdateAvailable"
    /// is answered with a SelfUpdateStatus, "CheckingSelfUpdate" and "RestartLaterPrompt" with a
    /// bool.
    /// </summary>
    public class QueryMiteVelSelfUpdateXME : BaseXME
    {
    }

    /// <summary>
    /// Asks whether the software catalog is being updated (EventTarget "CheckingDatabaseStatus");
    /// the answer is a bool, true while it is.
    /// </summary>
    public class QueryDataBaseStatusXME : BaseXME
    {
    }

    /// <summary>
    /// Tells the software page that its list is fetched and can be shown (EventTarget
    /// "RefreshSoftwareList").
    /// </summary>
    public class ManageSoftwareXME : BaseXME
    {
    }
}

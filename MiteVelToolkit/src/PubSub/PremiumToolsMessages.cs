namespace MiteVelToolkit.PubSub
{
    /// <summary>The licence of the premium tools may have changed (after an activation): tiles showing it refresh.</summary>
    public class IoloLicenseStatusChange : BaseXME
    {
    }

    /// <summary>
    /// The administrative service shuts down (EventTarget "VCAdminShuttingDown"); a part that holds
    /// outside objects releases them and answers with EventTarget "CleanupComplete".
    /// </summary>
    public class ShutdownVCAdmin : BaseXME
    {
    }
}

namespace MiteVelToolkit.PubSub
{
    /// <summary>Tells that the premium tools' licence status changed (after an activation).</summary>
    public class IoloLicenseStatusChange : BaseXME
    {
    }
}

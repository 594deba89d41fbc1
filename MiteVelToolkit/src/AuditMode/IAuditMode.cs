namespace MiteVelToolkit.AuditMode
{
    /// <summary>
    /// Whether Windows runs in audit mode (the maker's set-up before the first user): features
    /// that change the system are refused then.
    /// </summary>
    public interface IAuditMode
    {
        bool IsInAuditMode();
    }
}

namespace MiteVelToolkit.AuditMode
{
    /// <summary>
    /// Whether Windows runs in audit mode (the maker's factory setup), where the suite changes
    /// nothing on the machine.
    /// </summary>
    public interface IAuditMode
    {
        bool IsInAuditMode();
    }
}

/*
 * Progress states for an operation, with Undefined as the default value.
 */
namespace NetworkDiagnosticsPL.ViewModel
{
    public enum Status
    {
        Undefined,
        InProgress,
        Completed,
        Cancelled,
        Error
    }
}

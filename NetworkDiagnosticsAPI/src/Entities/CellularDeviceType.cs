/*
 * Kinds of cellular device; Unknown and NONE share the value zero.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum CellularDeviceType
    {
        NONE = 0,
        Unknown = NONE,
        GSM,
        CDMA
    }
}

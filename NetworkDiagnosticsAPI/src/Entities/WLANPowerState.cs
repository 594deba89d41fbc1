/*
 * WLAN power states: Unknown is 0, On is 1, Off is 2.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum WLANPowerState
    {
        WLANPowerStateUnknown,
        WLANPowerStateOn,
        WLANPowerStateOff
    }
}

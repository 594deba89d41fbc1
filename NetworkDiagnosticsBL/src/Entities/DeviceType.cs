namespace NetworkDiagnosticsBL.Entities
{
    /// <summary>
    /// The kind of a network device; its name is what AdapterInfo.ConnectionType shows.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        LAN,
        WLAN,
        Bluetooth,
        WWAN
    }
}

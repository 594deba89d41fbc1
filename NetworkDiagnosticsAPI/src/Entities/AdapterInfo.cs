namespace NetworkDiagnosticsAPI.Entities
{
    /// <summary>
    /// Store connection relevant information
    /// </summary>
    public class AdapterInfo
    {
        /// <summary>
        /// Friendly network name in adapter, like Local Area Connection/WLAN/Bluetooth
        /// </summary>
        public string ConnectionName { get; set; }
        /// <summary>
        /// Mac Address incliding ':'
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// The driver publisher
        /// </summary>
        public string DriverPublisher { get; set; }
        /// <summary>
        /// The driver version
        /// </summary>
        public string DriverVersion { get; set; }
        /// <summary>
        /// The IPV4 Address if any, for example: 
        /// 10.0.0.1
        /// </summary>
        public string IPv4Address { get; set; }
        /// <summary>
        /// The IPv6 Address if any
        /// </summary>
        public string IPv6Address { get; set; }
        /// <summary>
        /// The adapter name in the system
        /// </summary>
        public string AdapterName { get; set; }
        /// <summary>
        /// True -> The Connection is on
        /// False -> The connection is off
        /// </summary>
        public bool ConnectionState { get; set; }
        /// <summary>
        /// Connection type, according to adapter name: LAN/WLAN/Bluetooth/WWAN/Unknown
        /// </summary>
        public string ConnectionType { get; set; }
    }
}

/*
 * Plain data holder for one router or gateway: its connection name, IP and MAC address, and maker
 * name and URL, all settable strings.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    /// <summary>
    /// Info about the Router/Gateway if any
    /// </summary>
    public class RouterInfo
    {
        #region Name | IP | MAC | Manufacturer

        public string ConnectionName { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerURL { get; set; }

        #endregion
    }
}

/*
 * Plain record of a device's description, GUID string and device type.
 */
namespace NetworkDiagnosticsBL.Entities
{
    public class DeviceInfo
    {
        public string strDes;
        public string strGUID;
        public DeviceType deviceType;
    }
}

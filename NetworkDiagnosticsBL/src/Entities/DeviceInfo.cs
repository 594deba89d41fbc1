/*
 * Plain record of one device: a description string, a GUID string and a device type, all public
 * fields.
 */
using System;

namespace NetworkDiagnosticsBL.Entities
{
    public class DeviceInfo
    {
        public String strDes;
        public String strGUID;
        public DeviceType deviceType;
    }
}

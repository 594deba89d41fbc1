/*
 * Pairs an adapter's NetworkInterface Id with the device type found for it by description matching
 * in GetAdapterServiceInfo. CablePlugin uses entries of type LAN to pick which adapters to check
 * for a live link.
 */
using System;

namespace NetworkDiagnosticsBL.Entities
{
    class AdapterServiceInfo
    {
        private string m_strAdapterId;
        private DeviceType m_enumDeviceType;

        /// <summary>
        /// AdapterId
        /// </summary>
        public string AdapterId
        {
            get
            {
                return m_strAdapterId;
            }
            set
            {
                m_strAdapterId = value;
            }
        }

        /// <summary>
        /// Device Type
        /// </summary>
        public DeviceType Type
        {
            get
            {
                return m_enumDeviceType;
            }
            set
            {
                m_enumDeviceType = value;
            }
        }
    }
}

/*
 * Holds the part of an adapter snapshot that is kept for adapters that are up, copied field by
 * field from AdapterBaseInfo in GetAdapterConnectedInfo. Interface type, status and IPv6 address
 * are not carried over. GatewayConnectivityDetector uses IPv4Address as the source and
 * GatewayAddress as the target of an ARP request.
 */
namespace NetworkDiagnosticsBL.Entities
{
    class AdapterConnectedInfo
    {
        private string m_strAdapterName; 
        private string m_strAdapterId;       
        private string m_strConnectionName;  
        private string m_strIPv4Address;     
        private string m_strGatewayAddress;  
        private string m_strMac;             

        /// <summary>
        /// get the adapter name
        /// </summary>
        public string AdapterName
        {
            get
            {
                return m_strAdapterName;
            }
            set
            {
                m_strAdapterName = value;
            }
        }

        /// <summary>
        /// Holds the same NetworkInterface.Id value as the base record.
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
        /// Connection name
        /// </summary>
        public string ConnectionName
        {
            get
            {
                return m_strConnectionName;
            }
            set
            {
                m_strConnectionName = value;
            }
        }

        /// <summary>
        /// IP Address
        /// </summary>
        public string IPv4Address
        {
            // Copied from AdapterBaseInfo.IPv4Address, so it is null for an adapter with no IPv4 address.
            get
            {
                return m_strIPv4Address;
            }
            set
            {
                m_strIPv4Address = value;
            }
        }

        /// <summary>
        /// Gateway Address
        /// </summary>
        public string GatewayAddress
        {
            // Null when the adapter has no gateway; the value is passed unchanged as the ARP
            // destination.
            get
            {
                return m_strGatewayAddress;
            }
            set
            {
                m_strGatewayAddress = value;
            }
        }

        /// <summary>
        /// Mac address
        /// </summary>
        public string MAC
        {
            // Keeps the hex form without separators from the base record, which differs from
            // ARPSender's dashed string output.
            get
            {
                return m_strMac;
            }
            set
            {
                m_strMac = value;
            }
        }
    }
}

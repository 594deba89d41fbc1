/*
 * Holds one adapter's snapshot as filled by GetAdapterBaseInfo: identifiers and names, interface
 * type and status as enum names, addresses and MAC, all as plain strings. Each property only reads
 * or writes its backing field. Nothing is validated, and any field that is never set stays null.
 */
namespace NetworkDiagnosticsBL.Entities
{
    class AdapterBaseInfo
    {
        private string m_strAdapterId;             
        private string m_strConnectionName;       
        private string m_strAdapterName;           
        private string m_strNetworkInterfaceType;  
        private string m_strOperationStatus;       
        private string m_strIPV4;                 
        private string m_strIPV6;                  
        private string m_strMAC;                    
        private string m_strGateway;               

        /// <summary>
        /// Set from NetworkInterface.Id; CablePlugin later compares this value with the IP Helper
        /// adapter name.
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
        /// Set from NetworkInterface.Name.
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
        /// Set from NetworkInterface.Description; device-type matching uses this value.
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
        /// Holds an enum name such as "Ethernet".
        /// </summary>
        public string NetworkInterfaceType
        {
            get
            {
                return m_strNetworkInterfaceType;
            }
            set
            {
                m_strNetworkInterfaceType = value;
            }
        }

        /// <summary>
        /// Holds the OperationalStatus enum name. GetAdapterConnectedInfo keeps only entries equal
        /// to "Up".
        /// </summary>
        public string OperationStatus
        {
            get
            {
                return m_strOperationStatus;
            }
            set
            {
                m_strOperationStatus = value;
            }
        }

        /// <summary>
        /// Filled with the last IPv4 unicast address of the adapter.
        /// </summary>
        public string IPv4Address
        {
            get
            {
                return m_strIPV4;
            }
            set
            {
                m_strIPV4 = value;
            }
        }
              
        /// <summary>
        /// Filled with the last IPv6 unicast address, if the adapter has one.
        /// </summary>
        public string IPv6Address
        {
            get
            {
                return m_strIPV6;
            }
            set
            {
                m_strIPV6 = value;
            }
        }

        /// <summary>
        /// Hex digits with no separators, taken from PhysicalAddress.ToString.
        /// </summary>
        public string MAC
        {
            get
            {
                return m_strMAC;
            }
            set
            {
                m_strMAC = value;
            }
        }
            
        /// <summary>
        /// Holds the last gateway listed, or null when the adapter has none.
        /// </summary>
        public string GatewayAddress
        {
            get
            {
                return m_strGateway;
            }
            set
            {
                m_strGateway = value;
            }
        }
    }
}

/*
 * Describes one connected adapter in the GetMultipleConnections result: its description, its
 * connection name and the device type taken from the first DeviceInfo whose description it
 * contains. The list is returned only when two or more such adapters exist.
 */
namespace NetworkDiagnosticsBL.Entities
{
    class MultipleConnectionsInfo
    {
        private string m_strAdapterName;
        private string m_strConnectionName;
        private DeviceType m_enumDeviceType;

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

        public DeviceType AdapterDeviceType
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

/*
 * Treats the machine as connected to its gateway when any connected adapter gets an ARP reply from
 * its gateway, sent from the adapter's own IPv4 address. It returns false when the adapter lookup
 * fails, every entry is null, or no gateway answers.
 */
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
    internal class GatewayConnectivityDetector : IConnectivityDetector
    {
        public bool IsConnected()
        {
            bool status = false;

            AdapterConnectedInfo[] infos;
            if(!AdapterInfoManagement.GetAdapterConnectedInfo(out infos))
                return false;

            foreach (var info in infos)
            {
                if (info == null)
                    continue;

                byte[] physAddr;
                if(ARPSender.SendARPMessage(info.GatewayAddress, info.IPv4Address, out physAddr))
                {
                    return true;
                }

                status = false;
            }

            return status;
        }
    }
}

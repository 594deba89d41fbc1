/*
 * Judges gateway reachability by sending an ARP request from each up adapter's IPv4 address to its
 * gateway. The first adapter whose request succeeds makes IsConnected return true. If no request
 * succeeds, or the adapter list cannot be built, it returns false.
 */
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The Gateway Connnectivity Detector
    /// </summary>
    class GatewayConnectivityDetector : IConnectivityDetector
    {
        /// <summary>
        /// Check whether the gateway is connectted
        /// </summary>
        /// <returns>Gateway connect result</returns>
        public bool IsConnected()
        {
            bool bRtnVal = false;

            AdapterConnectedInfo[] adapterConInfoList = null;

            if (AdapterInfoManagement.GetAdapterConnectedInfo(out adapterConInfoList))
            {
                foreach (AdapterConnectedInfo adapterConInfo in adapterConInfoList)
                {
                    if (null == adapterConInfo)
                    {
                        continue;
                    }

                    byte[] PhysicalAddress;

                    if (ARPSender.SendARPMessage(adapterConInfo.GatewayAddress, adapterConInfo.IPv4Address, out PhysicalAddress))
                    {
                        return true;
                    }

                    // A failure on one adapter does not stop the loop, so later adapters still get
                    // a try.
                    bRtnVal = false;
                }
            }

            return bRtnVal;
        }
    }
}

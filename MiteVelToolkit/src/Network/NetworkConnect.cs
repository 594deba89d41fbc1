using System.Linq;
using System.Net.NetworkInformation;

namespace MiteVelToolkit.Network
{
    /// <summary>What the shell's internet indicator shows.</summary>
    public enum InternetConnectionState
    {
        Connected,
        LimitedConnectivity,
        DisConnected
    }

    public class NetworkConnect
    {
        /// <summary>
        /// True when the internet can't be reached but a local network is up: an interface other
        /// than loopback or a tunnel is operational.
        /// </summary>
        public bool IsLimitedConnection()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }
    }
}

/*
 * Clears the local DNS resolver cache through the native DnsFlushResolverCache call and returns
 * its success flag unchanged.
 */
using System.Runtime.InteropServices;
using System.Management;

namespace NetworkDiagnosticsBL
{
    class DNSAPI
    {
        [DllImport("dnsapi.dll")]
        static extern bool DnsFlushResolverCache();

        public bool FlushDNSCache()
        {
            return DnsFlushResolverCache();
        }
    }
}

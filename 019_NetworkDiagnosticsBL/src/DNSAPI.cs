/*
 * Clears the local DNS resolver cache through dnsapi and reports whether the call succeeded.
 */
using System.Runtime.InteropServices;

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

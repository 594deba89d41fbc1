/*
 * Resolves the hardware address of an IPv4 host by sending an ARP request through the IP Helper
 * API. The byte overload converts both dotted addresses with inet_addr, lets SendARP fill a
 * six-byte buffer, and reports success when the call returns zero. The string overload calls the
 * byte overload and formats the six bytes as lowercase hex pairs joined by dashes.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// ARP Sender
    /// </summary>
    internal static class ARPSender
    {
        [DllImport("Ws2_32.dll")]
        private static extern uint inet_addr(string ip);

        [DllImport("iphlpapi.dll")]
        private static extern int SendARP(uint destinationIP, uint sourceIP, [Out] byte[] physicalAddress, ref uint physicalAddressLength);

        /// <summary>
        /// Send ARP message
        /// </summary>
        /// <param name="DestinationIP">destination IP</param>
        /// <param name="SourceIP">source IP</param>
        /// <param name="PhysicalAddress">retrieved physical address(MAC), length is 6 bytes</param>
        /// <returns>Send Result</returns>
        public static bool SendARPMessage(string DestinationIP, string SourceIP, out byte[] PhysicalAddress)
        {
            PhysicalAddress = new byte[6];
            // SendARP reads the buffer size from len and may write back how many bytes it filled,
            // but the caller always gets the full six-byte array.
            uint len = (uint)PhysicalAddress.Length;
            uint dest = inet_addr(DestinationIP);
            uint src = inet_addr(SourceIP);
            int resut = SendARP(dest, src, PhysicalAddress, ref len);
            return resut == 0;
        }

        public static bool SendARPMessage(string DestinationIP, string SourceIP, out string PhysicalAddress)
        {
            PhysicalAddress = String.Empty;
            byte[] PhysicalByte;

            if (SendARPMessage(DestinationIP, SourceIP, out PhysicalByte))
            {
                // Example: bytes 0A 1B 2C 3D 4E 5F become "0a-1b-2c-3d-4e-5f"; x2 pads single
                // digits with a leading zero.
                PhysicalAddress = String.Format("{0:x2}-{1:x2}-{2:x2}-{3:x2}-{4:x2}-{5:x2}",
                                    PhysicalByte[0], PhysicalByte[1],
                                    PhysicalByte[2], PhysicalByte[3],
                                    PhysicalByte[4], PhysicalByte[5]);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

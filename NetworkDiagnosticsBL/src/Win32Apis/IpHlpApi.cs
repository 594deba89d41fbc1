using System;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL.Win32Apis
{
    /// <summary>
    /// IP_ADAPTER_INFO of the IP Helper API: one entry of the list GetAdaptersInfo returns, linked
    /// through Next. The sizes come from IpHlpConstants.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IP_ADAPTER_INFO
    {
        public IntPtr Next;
        public uint ComboIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IpHlpConstants.MAX_ADAPTER_NAME_LENGTH + 4)]
        public byte[] AdapterName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IpHlpConstants.MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
        public byte[] Description;
        public uint AddressLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IpHlpConstants.MAX_ADAPTER_ADDRESS_LENGTH)]
        public byte[] Address;
        public uint Index;
        public uint Type;
        public uint DhcpEnabled;
        public IntPtr CurrentIpAddress;
        public IP_ADDR_STRING IpAddressList;
        public IP_ADDR_STRING GatewayList;
        public IP_ADDR_STRING DhcpServer;
        public int HaveWins;
        public IP_ADDR_STRING PrimaryWinsServer;
        public IP_ADDR_STRING SecondaryWinsServer;
        public long LeaseObtained;
        public long LeaseExpires;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IP_ADDR_STRING
    {
        public IntPtr Next;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IpAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IpMask;
        public uint Context;
    }

    /// <summary>
    /// The operational state of an interface in MIB_IFROW.
    /// </summary>
    public enum INTERNAL_IF_OPER_STATUS
    {
        IF_OPER_STATUS_NON_OPERATIONAL = 0,
        IF_OPER_STATUS_UNREACHABLE = 1,
        IF_OPER_STATUS_DISCONNECTED = 2,
        IF_OPER_STATUS_CONNECTING = 3,
        IF_OPER_STATUS_CONNECTED = 4,
        IF_OPER_STATUS_OPERATIONAL = 5
    }

    /// <summary>
    /// MIB_IFROW of the IP Helper API: GetIfEntry reads dwIndex and fills the rest.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MIB_IFROW
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string wszName;
        public uint dwIndex;
        public uint dwType;
        public uint dwMtu;
        public uint dwSpeed;
        public uint dwPhysAddrLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] bPhysAddr;
        public uint dwAdminStatus;
        public INTERNAL_IF_OPER_STATUS dwOperStatus;
        public uint dwLastChange;
        public uint dwInOctets;
        public uint dwInUcastPkts;
        public uint dwInNUcastPkts;
        public uint dwInDiscards;
        public uint dwInErrors;
        public uint dwInUnknownProtos;
        public uint dwOutOctets;
        public uint dwOutUcastPkts;
        public uint dwOutNUcastPkts;
        public uint dwOutDiscards;
        public uint dwOutErrors;
        public uint dwOutQLen;
        public uint dwDescrLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] bDescr;
    }

    /// <summary>
    /// IP_ADAPTER_INDEX_MAP: one adapter of the IPv4 interface list, as IpReleaseAddress and
    /// IpRenewAddress take it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct IP_ADAPTER_INDEX_MAP
    {
        public uint Index;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IpHlpConstants.MAX_ADAPTER_NAME)]
        public string Name;
    }

    /// <summary>
    /// Releases and renews the DHCP leases of the IPv4 adapters, as "ipconfig /release" and
    /// "ipconfig /renew" do.
    /// </summary>
    public static class IPLease
    {
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("iphlpapi.dll")]
        private static extern uint GetInterfaceInfo(IntPtr pIfTable, ref int dwOutBufLen);

        [DllImport("iphlpapi.dll")]
        private static extern uint IpReleaseAddress(ref IP_ADAPTER_INDEX_MAP AdapterInfo);

        [DllImport("iphlpapi.dll")]
        private static extern uint IpRenewAddress(ref IP_ADAPTER_INDEX_MAP AdapterInfo);

        /// <summary>True when the lease of at least one adapter was released.</summary>
        public static bool ReleaseAll()
        {
            return ForEachAdapter(IpReleaseAddress);
        }

        /// <summary>True when the lease of at least one adapter was renewed.</summary>
        public static bool RenewAll()
        {
            return ForEachAdapter(IpRenewAddress);
        }

        private delegate uint AdapterCall(ref IP_ADAPTER_INDEX_MAP adapter);

        private static bool ForEachAdapter(AdapterCall call)
        {
            int size = 0;
            if (GetInterfaceInfo(IntPtr.Zero, ref size) != ERROR_INSUFFICIENT_BUFFER)
            {
                return false;
            }
            bool done = false;
            IntPtr table = Marshal.AllocHGlobal(size);
            try
            {
                if (GetInterfaceInfo(table, ref size) != IpHlpConstants.NO_ERROR)
                {
                    return false;
                }
                // IP_INTERFACE_INFO: the count (a LONG), then the entries.
                int count = Marshal.ReadInt32(table);
                int entrySize = Marshal.SizeOf(typeof(IP_ADAPTER_INDEX_MAP));
                for (int i = 0; i < count; i++)
                {
                    IP_ADAPTER_INDEX_MAP adapter = (IP_ADAPTER_INDEX_MAP)Marshal.PtrToStructure(
                        new IntPtr(table.ToInt64() + 4 + i * entrySize), typeof(IP_ADAPTER_INDEX_MAP));
                    done |= call(ref adapter) == IpHlpConstants.NO_ERROR;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
            return done;
        }
    }
}

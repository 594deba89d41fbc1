using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using NetworkDiagnosticsBL.Entities;
using NetworkDiagnosticsBL.Win32Apis;

namespace NetworkDiagnosticsBL
{
    class CablePlugin
    {
        /// <summary>
        /// Retrieves adapter information for the specified network card on the local computer. 
        /// </summary>
        /// <param name="pAdapterInfo">A pointer to a buffer that receives a linked list of IP_ADAPTER_INFO structures. </param>
        /// <param name="pOutBufLen">
        /// A pointer to a ULONG variable that specifies the size, in bytes, of the buffer pointed to by the pAdapterInfo parameter. 
        /// When the GetAdaptersInfo returns ERROR_BUFFER_OVERFLOW, pOutBufferLen points to the required size, in bytes, to hold all the returned information. 
        /// </param>
        /// <returns>Error code</returns>
        [DllImport("Iphlpapi.dll", CharSet = CharSet.Auto)]
        private static extern uint GetAdaptersInfo(IntPtr pAdapterInfo, ref Int32 pOutBufLen);


        /// <summary>
        /// Retrieves information for the specified interface on the local computer. 
        /// </summary>
        /// <param name="IfRow">A pointer to a MIB_IFROW structure</param>
        /// <returns>Error code</returns>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        private static extern int GetIfEntry(ref MIB_IFROW IfRow);


        /// <summary>
        /// Gets all the adapter informations.
        /// </summary>
        /// <param name="adapterInfoCollection">adapter infomation collection</param>
        public void GetAdaptersInfos(out List<IP_ADAPTER_INFO> adapterInfoCollection)
        {
            adapterInfoCollection = new List<IP_ADAPTER_INFO>();

            // The first call deliberately passes a buffer sized for a single entry; with more than
            // one adapter GetAdaptersInfo reports ERROR_BUFFER_OVERFLOW and writes the size it
            // needs into structSize.
            int structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));

            IntPtr pAdapterInfo = Marshal.AllocHGlobal(structSize);

            uint retVal = GetAdaptersInfo(pAdapterInfo, ref structSize);

            // Retry once with the exact size the API asked for; without this, machines with
            // several adapters would return no adapters at all.
            if (retVal == IpHlpConstants.ERROR_BUFFER_OVERFLOW)
            {
                Marshal.FreeHGlobal(pAdapterInfo);
                pAdapterInfo = Marshal.AllocHGlobal(structSize);
                retVal = GetAdaptersInfo(pAdapterInfo, ref structSize);
            }

            // IP_ADAPTER_INFO entries form a linked list through Next, ending at a zero pointer;
            // each entry is copied into managed memory before the buffer is freed.
            if (retVal == IpHlpConstants.ERROR_SUCCESS && pAdapterInfo != IntPtr.Zero)
            {
                IntPtr pCurrentAdapterInfo = pAdapterInfo;
                IP_ADAPTER_INFO adapterInfo = new IP_ADAPTER_INFO();

                do
                {
                    adapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pCurrentAdapterInfo, typeof(IP_ADAPTER_INFO));

                    adapterInfoCollection.Add(adapterInfo);

                    pCurrentAdapterInfo = adapterInfo.Next;

                } while (pCurrentAdapterInfo != IntPtr.Zero);
            }

            // The whole linked list lives inside this one unmanaged block, so a single free
            // releases every entry and no pointer from the list may be used after this line.
            Marshal.FreeHGlobal(pAdapterInfo);
        }


        /// <summary>
        /// Check whether the cable is plugin
        /// </summary>
        /// <returns>whether the cable is plugin</returns>
        public bool IsCablePlugin()
        {
            bool bRtnVal = false;

            bool found = false;

            AdapterServiceInfo[] adapterTypeInfoList = null;

            if (AdapterInfoManagement.GetAdapterServiceInfo(out adapterTypeInfoList))
            {
                foreach (AdapterServiceInfo adapterTypeInfo in adapterTypeInfoList)
                {
                    if (found)
                    {
                        break;
                    }
                    else
                    {
                        if (adapterTypeInfo.Type == DeviceType.LAN)
                        {
                            List<IP_ADAPTER_INFO> adapterInfoCollection;
                            // The adapter list is read again for every LAN adapter, so the cost
                            // grows with the number of LAN adapters.
                            GetAdaptersInfos(out adapterInfoCollection);

                            foreach (IP_ADAPTER_INFO adapterInfo in adapterInfoCollection)
                            {
                                // AdapterName is a fixed-size, zero-padded byte array, so only the
                                // bytes before the first zero are decoded before it is compared
                                // with the adapter id.
                                string strAdapterName = Encoding.Default.GetString(adapterInfo.AdapterName.TakeWhile(b => b != 0).ToArray());

                                if (adapterTypeInfo.AdapterId == strAdapterName)
                                {
                                    MIB_IFROW mibIfRow = new MIB_IFROW();
                                    // GetIfEntry reads dwIndex as input and fills the rest of the
                                    // row, so the index must be set before the call.
                                    mibIfRow.dwIndex = adapterInfo.Index;
                                    int result = GetIfEntry(ref mibIfRow);

                                    // A failed GetIfEntry ends the search over this LAN adapter's
                                    // entries only; the outer loop goes on to the next adapter.
                                    if (0 != result)
                                    {
                                        //handle error
                                        break;
                                    }

                                    if (INTERNAL_IF_OPER_STATUS.IF_OPER_STATUS_NON_OPERATIONAL != mibIfRow.dwOperStatus &&
                                        INTERNAL_IF_OPER_STATUS.IF_OPER_STATUS_DISCONNECTED != mibIfRow.dwOperStatus)
                                    {
                                        bRtnVal = true;

                                        found = true;
                                        break;
                                    }// if (INTERNAL_IF_OPER_STATUS.IF_OPER_STATUS_NON_OPERATIONAL != mibIfRow.dwOperStatus)

                                }// if (adapterTypeInfo.AdapterId == strAdapterName)

                            }// foreach (IP_ADAPTER_INFO adapterInfo in adapterInfoCollection)

                        }// if (adapterTypeInfo.Type == DeviceType.LAN)

                    }// if (found)

                }// foreach (AdapterServiceInfo adapterTypeInfo in adapterTypeInfoList)

            }// if (AdapterInfoManagement.GetAdapterServiceInfo(out adapterTypeInfoList))

            return bRtnVal;
        }

    }// class CablePlugin
}

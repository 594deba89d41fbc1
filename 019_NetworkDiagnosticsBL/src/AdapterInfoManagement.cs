/*
 * Gathers network adapter details for the diagnostics by combining the .NET NetworkInterface list
 * with the SetupAPI device and driver tables and a DeviceManagement device list.
 * GetAdapterBaseInfo is the root: it snapshots every interface that is neither loopback nor
 * tunnel. GetAdapterConnectedInfo narrows that snapshot to adapters whose status is Up.
 * GetMultipleConnections and GetAdapterServiceInfo match adapter descriptions against the device
 * list to attach a device type. GetAdapterDriverInfo works separately: it walks the SetupAPI
 * device set to find a device with the same description and reads its compatible driver's provider
 * and version. Each call takes a fresh snapshot, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// All members are static and the class holds no fields, so calls can be made in any order.
    /// </summary>
    class AdapterInfoManagement
    {
        /// <summary>
        /// Get verion from long
        /// </summary>
        /// <param name="version">version</param>
        /// <returns>version string</returns>
        private static string GetVersionFromLong(ulong version)
        {
            // 0xFFFF masks one 16-bit field of the packed version.
            ulong eightBits = 0xFFFF;
            StringBuilder sBuilder = new StringBuilder();
            ulong lowBits = 0;

            for (int i = 48; i >= 0; i = i - 16)
            {
                lowBits = (version >> i) & eightBits;
                sBuilder.Append(lowBits.ToString() + ".");
            }

            string strTemp = sBuilder.ToString();
            // Drops the trailing dot left by the last append.
            return strTemp.Substring(0, strTemp.Length - 1);
        }

        /// <summary>
        /// Get adapter driver information 
        /// </summary>
        /// <param name="description">adapter description</param>
        /// <param name="version">adapter version</param>
        /// <param name="provideName">adapter provide name</param>
        /// <returns>The valid information of driver version and driver provide name</returns>
        public static bool GetAdapterDriverInfo(string description, out string version, out string provideName)
        {
            version = string.Empty;
            provideName = string.Empty;
            bool bRtnVal = false;

            // Opens a device set for the class GUID held in SetupAPIWrapper.GUID_NET. The handle
            // must be released with SetupDiDestroyDeviceInfoList, which is done just before
            // returning.
            IntPtr hDeviceInfoSet = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET, null, IntPtr.Zero, 2);

            // With an invalid handle there is nothing to destroy, so the method returns false with
            // both outputs empty.
            if ((hDeviceInfoSet.ToInt64() == SetupAPIWrapper.INVALID_HANDLE_VALUE))
            {
                return bRtnVal;
            }

            SetupAPIWrapper.SP_DEVINFO_DATA devinfoData = new SetupAPIWrapper.SP_DEVINFO_DATA();
            // cbSize must hold the marshalled structure size before enumeration starts, or
            // SetupAPI rejects the structure.
            devinfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
            devinfoData.devInst = 0;
            devinfoData.classGuid = Guid.Empty;
            devinfoData.reserved = IntPtr.Zero;
            uint i;

            StringBuilder str = new StringBuilder("");
            // The capacity matches the 1000 passed as the buffer size to the registry-property
            // call below.
            str.Capacity = 1000;

            // The loop ends when SetupDiEnumDeviceInfo returns false, which happens after the last
            // device index.
            for (i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDeviceInfoSet, i, devinfoData); i++)
            {
                // Property 0 is read into str. A failed read ends the whole search, and the method
                // then returns false.
                if (!SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(
                                             hDeviceInfoSet, devinfoData, 0,
                                             0, str, 1000, IntPtr.Zero))
                {
                    break;
                }

                // The match is exact and case-sensitive against the caller's description.
                if (str.ToString().Equals(description))
                {
                    // Builds the compatible-driver list that SetupDiEnumDriverInfo walks below. If
                    // this fails, the search ends and the result is false.
                    if (!SetupAPIWrapper.SetupDiBuildDriverInfoList(hDeviceInfoSet, devinfoData, SetupAPIWrapper.SPDIT_COMPATDRIVER))
                    {
                        break;
                    }
                    SetupAPIWrapper.SP_DRVINFO_DATA drvInfoData = new SetupAPIWrapper.SP_DRVINFO_DATA();
                    drvInfoData.Description = string.Empty;
                    drvInfoData.DriverDate.dwHighDateTime = 0;
                    drvInfoData.DriverDate.dwLowDateTime = 0;
                    drvInfoData.DriverType = 0;
                    drvInfoData.DriverVersion = 0;
                    drvInfoData.MfgName = string.Empty;
                    drvInfoData.ProviderName = string.Empty;
                    drvInfoData.Reserved = IntPtr.Zero;
                    // cbSize must be set before the first SetupDiEnumDriverInfo call; each later
                    // call refills drvInfoData in place.
                    drvInfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DRVINFO_DATA));

                    uint j;

                    for (j = 0; SetupAPIWrapper.SetupDiEnumDriverInfo(hDeviceInfoSet, devinfoData, SetupAPIWrapper.SPDIT_COMPATDRIVER, j, ref drvInfoData); j++)
                    {
                        // The driver entry is also chosen by exact description match. If no driver
                        // matches, the outputs stay empty and the result is false.
                        if (drvInfoData.Description.ToString().Equals(description))
                        {
                            provideName = drvInfoData.ProviderName;
                            version = GetVersionFromLong(drvInfoData.DriverVersion);

                            bRtnVal = true;

                            break;
                        }
                    }

                    // Only the first device with a matching description is examined, whether or
                    // not one of its drivers matched.
                    break;
                }
            }

            // Destroying the set also frees the driver list built for its device.
            SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDeviceInfoSet);
            return bRtnVal;
        }

        /// <summary>
        /// Get adapter baes informations.
        /// </summary>
        /// <param name="adapterBaseInfoList">adapter base info list</param>
        /// <returns>return true if success, otherwise return false</returns>
        public static bool GetAdapterBaseInfo(out AdapterBaseInfo[] adapterBaseInfoList)
        {
            adapterBaseInfoList = null;
            bool bRtnVal = false;

            // Takes one snapshot of all interfaces. An empty result returns false and leaves the
            // array null.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            if (nics.Length == 0)
            {
                return bRtnVal;
            }

            List<AdapterBaseInfo> resultAdapterList = new List<AdapterBaseInfo>();

            foreach (NetworkInterface nic in nics)
            {
                // Loopback and tunnel interfaces are left out of every list built from this
                // method.
                if ((nic.NetworkInterfaceType != NetworkInterfaceType.Loopback) && (nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
                {
                    AdapterBaseInfo adapterInfo = new AdapterBaseInfo();

                    adapterInfo.AdapterId = nic.Id.ToString();
                    adapterInfo.ConnectionName = nic.Name.ToString();
                    adapterInfo.AdapterName = nic.Description.ToString();
                    adapterInfo.NetworkInterfaceType = nic.NetworkInterfaceType.ToString();
                    adapterInfo.OperationStatus = nic.OperationalStatus.ToString();

                    IPInterfaceProperties adapterProperties = nic.GetIPProperties();

                    UnicastIPAddressInformationCollection uniCast = adapterProperties.UnicastAddresses;
                    // When several addresses exist, each match overwrites the one before it, so
                    // the last IPv4 address and the last link-local IPv6 address win.
                    if (uniCast.Count > 0)
                    {
                        foreach (UnicastIPAddressInformation uni in uniCast)
                        {
                            // An address that is not IPv4 is kept only if it is link-local; global
                            // IPv6 addresses are ignored.
                            if (uni.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                adapterInfo.IPv4Address = uni.Address.ToString();
                            }
                            else if (uni.Address.IsIPv6LinkLocal)
                            {
                                adapterInfo.IPv6Address = uni.Address.ToString();
                            }
                        }
                    }

                    // PhysicalAddress.ToString gives uppercase hex digits with no separators,
                    // unlike ARPSender's dashed lowercase form.
                    adapterInfo.MAC = (nic.GetPhysicalAddress()).ToString();

                    GatewayIPAddressInformationCollection gatewayCollection = adapterProperties.GatewayAddresses;
                    if (gatewayCollection.Count > 0)
                    {
                        // As with the addresses, the last gateway listed wins. With no gateway the
                        // field stays null.
                        foreach (GatewayIPAddressInformation gateway in gatewayCollection)
                        {
                            adapterInfo.GatewayAddress = gateway.Address.ToString();
                        }
                    }

                    resultAdapterList.Add(adapterInfo);
                }
            }

            // Success is returned even if every interface was filtered out, which gives an empty
            // array.
            adapterBaseInfoList = resultAdapterList.ToArray();

            bRtnVal = true;
            return bRtnVal;
        }

        /// <summary>
        /// Get adapter connected informations.
        /// </summary>
        /// <param name="adapterConInfoList">adapter connected info list</param>
        /// <returns>return true if success, otherwise return false</returns>
        public static bool GetAdapterConnectedInfo(out AdapterConnectedInfo[] adapterConInfoList)
        {
            adapterConInfoList = null;
            bool bRtnVal = false;

            AdapterBaseInfo[] baseInfoList = null;

            // Builds on the base list, so a failure there is passed on as false.
            if (!GetAdapterBaseInfo(out baseInfoList))
            {
                return bRtnVal;
            }

            List<AdapterConnectedInfo> resultAdapterList = new List<AdapterConnectedInfo>();

            foreach (AdapterBaseInfo baseInfo in baseInfoList)
            {
                // Compares against the string name of the OperationalStatus value. Only adapters
                // reported as Up are kept; Down, Dormant and the other states are dropped.
                if (baseInfo.OperationStatus == "Up")
                {
                    AdapterConnectedInfo adapterInfo = new AdapterConnectedInfo();

                    adapterInfo.AdapterName = baseInfo.AdapterName;
                    adapterInfo.AdapterId = baseInfo.AdapterId;
                    adapterInfo.ConnectionName = baseInfo.ConnectionName;
                    adapterInfo.IPv4Address = baseInfo.IPv4Address;
                    adapterInfo.GatewayAddress = baseInfo.GatewayAddress;
                    adapterInfo.MAC = baseInfo.MAC;

                    resultAdapterList.Add(adapterInfo);
                }
            }

            // The result can be an empty array with true when no adapter is up.
            adapterConInfoList = resultAdapterList.ToArray();

            bRtnVal = true;
            return bRtnVal;
        }

        /// <summary>
        /// Get multiple Connections
        /// </summary>
        /// <param name="multipleConnInfoList">information list</param>
        /// <returns>Return true if success, otherwise return false</returns>
        public static bool GetMultipleConnections(out MultipleConnectionsInfo[] multipleConnInfoList)
        {
            bool bRtnVal = false;

            multipleConnInfoList = null;

            AdapterConnectedInfo[] adapterConInfoList = null;

            if (!GetAdapterConnectedInfo(out adapterConInfoList))
            {
                return bRtnVal;
            }

            // Each DeviceInfo entry pairs a device description with its device type.
            DeviceManagement devMgr = new DeviceManagement();
            DeviceInfo[] devList = devMgr.GetDeviceInfo();

            List<MultipleConnectionsInfo> resultList = new List<MultipleConnectionsInfo>();

            foreach (AdapterConnectedInfo connectionInfo in adapterConInfoList)
            {
                foreach (DeviceInfo devInfo in devList)
                {
                    // Substring match: the adapter's description must contain the device's strDes.
                    // The first device that matches supplies the type and later ones are ignored.
                    // An adapter with no matching device is left out.
                    if (connectionInfo.AdapterName.Contains(devInfo.strDes))
                    {
                        MultipleConnectionsInfo multipleConnection = new MultipleConnectionsInfo();

                        multipleConnection.AdapterName = connectionInfo.AdapterName;
                        multipleConnection.ConnectionName = connectionInfo.ConnectionName;
                        multipleConnection.AdapterDeviceType = devInfo.deviceType;

                        resultList.Add(multipleConnection);

                        break;
                    }
                }
            }

            // True only when at least two connected adapters matched a device. With zero or one
            // match, the output stays null and the result is false.
            if (resultList.Count > 1)
            {
                multipleConnInfoList = resultList.ToArray();
                bRtnVal = true;
            }


            return bRtnVal;
        }

        /// <summary>
        /// Get adapter type informations.
        /// </summary>
        /// <param name="adapterTypeInfoList">adapter type info list</param>
        /// <returns>return true if success, otherwise return false</returns>
        public static bool GetAdapterServiceInfo(out AdapterServiceInfo[] adapterTypeInfoList)
        {
            adapterTypeInfoList = null;
            bool bRtnVal = false;

            AdapterBaseInfo[] baseInfoList = null;

            if (!GetAdapterBaseInfo(out baseInfoList))
            {
                return bRtnVal;
            }

            DeviceManagement devMgr = new DeviceManagement();
            DeviceInfo[] devList = devMgr.GetDeviceInfo();

            List<AdapterServiceInfo> resultList = new List<AdapterServiceInfo>();

            foreach (AdapterBaseInfo adapterInfo in baseInfoList)
            {
                foreach (DeviceInfo devInfo in devList)
                {
                    // Uses the same first-match substring rule as GetMultipleConnections, but over
                    // all base adapters rather than only the connected ones.
                    if (adapterInfo.AdapterName.Contains(devInfo.strDes))
                    {
                        AdapterServiceInfo adapterDeviceInfo = new AdapterServiceInfo();

                        adapterDeviceInfo.AdapterId = adapterInfo.AdapterId;
                        adapterDeviceInfo.Type = devInfo.deviceType;

                        resultList.Add(adapterDeviceInfo);

                        break;
                    }
                }
            }

            // Unlike GetMultipleConnections, this succeeds with any count, including zero.
            adapterTypeInfoList = resultList.ToArray();

            bRtnVal = true;
            return bRtnVal;
        }
    }
}

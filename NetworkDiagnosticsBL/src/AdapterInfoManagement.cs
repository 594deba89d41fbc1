using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using NetworkDiagnosticsBL.Entities;
using MiteVelToolkit;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    class AdapterInfoManagement
    {
        private static string GetVersionFromLong(ulong version)
        {
            ulong versionParamsMask = (ulong)(0xffff); //0000_0000_0000_ffff
            StringBuilder version1 = new StringBuilder();
            ulong versionPrama;
            for (int i = (4 - 1) * 16; i >= 0; i -= 16)
            {
                versionPrama = (version >> i) & versionParamsMask;
                version1.Append(versionPrama.ToString() + ".");
            }
            string str = version1.ToString();
            // Removes the trailing dot left by the loop.
            return str.Substring(0, (str.Length - 1));
        }
        
        /// <summary>
        /// Get device version
        /// </summary>
        public static bool GetAdapterDriverInfo(string description, out string version, out string provideName)
        {
            version = string.Empty; 
            provideName = string.Empty;
            bool bRet = false;
            IntPtr hDev = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET, null, IntPtr.Zero, SetupAPIWrapper.DIGCF_PRESENT);

            if (hDev.ToInt64() == SetupAPIWrapper.INVALID_HANDLE_VALUE)
            {
                return bRet;
            }
            SetupAPIWrapper.SP_DEVINFO_DATA DeviceInfoData = new SetupAPIWrapper.SP_DEVINFO_DATA();
            DeviceInfoData.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
            DeviceInfoData.devInst = 0;
            DeviceInfoData.classGuid = System.Guid.Empty;
            DeviceInfoData.reserved = IntPtr.Zero;
            StringBuilder sb = new StringBuilder("");
            sb.Capacity = 1000;
            uint i;
            // Enumeration stops when SetupDiEnumDeviceInfo returns false at the end of the list.
            for (i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDev, i, DeviceInfoData); i++)
            {
                // Any device whose description cannot be read ends the whole search, not just that
                // device.
                if (SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(hDev, DeviceInfoData, SetupAPIWrapper.SPDRP_DEVICEDESC, 0, sb, 1000, IntPtr.Zero) == false)
                {
                    break;
                }
                if (sb.ToString().Equals(description))
                {
                    if (SetupAPIWrapper.SetupDiBuildDriverInfoList(hDev, DeviceInfoData, SetupAPIWrapper.SPDIT_COMPATDRIVER) == false)
                    {
                        break;
                    }
                    SetupAPIWrapper.SP_DRVINFO_DATA driverInfo = new SetupAPIWrapper.SP_DRVINFO_DATA();
                    driverInfo.Description = string.Empty;
                    driverInfo.DriverDate.dwHighDateTime = 0;
                    driverInfo.DriverDate.dwLowDateTime = 0;
                    driverInfo.DriverType = 0;
                    driverInfo.DriverVersion = 0;
                    driverInfo.MfgName = string.Empty;
                    driverInfo.ProviderName = string.Empty;
                    driverInfo.Reserved = IntPtr.Zero;
                    // cbSize must be set before enumerating or the API rejects the structure.
                    driverInfo.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DRVINFO_DATA));
                    uint j;
                    for (j = 0; SetupAPIWrapper.SetupDiEnumDriverInfo(hDev, DeviceInfoData, SetupAPIWrapper.SPDIT_COMPATDRIVER, j, ref driverInfo); j++)
                    {
                        if (driverInfo.Description.ToString().Equals(description))
                        {
                            provideName = driverInfo.ProviderName;
                            version = GetVersionFromLong(driverInfo.DriverVersion);
                            bRet = true;
                            break;
                        }
                    }
                    // Only the first device with a matching description is examined, whether or
                    // not a driver matched.
                    break;
                }
            }

            

            // Destroying the set also frees the driver list built for its device.
            SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDev);
            return bRet;
        } 

        /// <summary>
        /// Get Network Adapter Base information including IPAddresses, Description, GatewayAddresses
        /// </summary>
        public static bool GetAdapterBaseInfo(out AdapterBaseInfo[] adapterBaseInfoList)
        {
            adapterBaseInfoList = null;
            bool bRet = false;

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces.Length == 0)
            {
                return bRet;
            }

            List<AdapterBaseInfo> adapterBaseInfoLists = new List<AdapterBaseInfo>();
           
            foreach (NetworkInterface item in networkInterfaces)
            {
                // Loopback and tunnel adapters are left out of every list built from this one.
                if (item.NetworkInterfaceType == NetworkInterfaceType.Loopback || item.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }
                AdapterBaseInfo baseInfo = new AdapterBaseInfo();
                baseInfo.AdapterId = item.Id.ToString();
                baseInfo.ConnectionName = item.Name.ToString();
                baseInfo.AdapterName = item.Description.ToString();
                baseInfo.NetworkInterfaceType = item.NetworkInterfaceType.ToString();
                baseInfo.OperationStatus = item.OperationalStatus.ToString();
                IPInterfaceProperties ipInterProp = item.GetIPProperties();
                UnicastIPAddressInformationCollection unicastIPAddressInfoCollection = ipInterProp.UnicastAddresses;
                if (unicastIPAddressInfoCollection.Count > 0)
                {
                    foreach (UnicastIPAddressInformation unicastIPAddressInfo in unicastIPAddressInfoCollection)
                    { 
                        // IPv4 addresses land in IPv4Address and IPv6 ones in IPv6Address; the last
                        // one seen of each wins.
                        if (unicastIPAddressInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            baseInfo.IPv4Address = unicastIPAddressInfo.Address.ToString();
                        }
                        else
                        {
                            baseInfo.IPv6Address = unicastIPAddressInfo.Address.ToString();
                        }
                    }
                    
                }
                baseInfo.MAC = item.GetPhysicalAddress().ToString();
                GatewayIPAddressInformationCollection gatewayIPAddressInfoCollection = ipInterProp.GatewayAddresses;
                if (gatewayIPAddressInfoCollection.Count > 0)
                {
                   
                    foreach (GatewayIPAddressInformation gatewayIPAddressInfo in gatewayIPAddressInfoCollection)
                    {
                        // Only the last gateway listed is kept.
                        baseInfo.GatewayAddress = gatewayIPAddressInfo.Address.ToString();
                    }
                    
                }
                adapterBaseInfoLists.Add(baseInfo);
            }
            adapterBaseInfoList = adapterBaseInfoLists.ToArray();
            bRet = true;
            return bRet;
        }
    
    
        /// <summary>
        /// Get Adapter Connection Information, except the adapter whose operation status is disabled
        /// </summary>
        public static bool GetAdapterConnectedInfo(out AdapterConnectedInfo[] adapterConInfoList)
        {
            adapterConInfoList = null;
            bool bRet = false;

            AdapterBaseInfo[] adapterInfoList = null;
            bool bGetBaseInfo = AdapterInfoManagement.GetAdapterBaseInfo(out adapterInfoList);
            if (!bGetBaseInfo)
            {
                return bRet;
            }

            List<AdapterConnectedInfo> conInfoList = new List<AdapterConnectedInfo>();
            foreach (AdapterBaseInfo info in adapterInfoList)
            {
                // Compares the enum's string form, so it must stay in step with
                // OperationalStatus.ToString() in GetAdapterBaseInfo.
                if (info.OperationStatus == "Up")
                {
                    AdapterConnectedInfo tmpInfo = new AdapterConnectedInfo();
                    tmpInfo.AdapterName = info.AdapterName;
                    tmpInfo.AdapterId = info.AdapterId;
                    tmpInfo.ConnectionName = info.ConnectionName;
                    tmpInfo.IPv4Address = info.IPv4Address;
                    tmpInfo.GatewayAddress = info.GatewayAddress;
                    tmpInfo.MAC = info.MAC;
                    conInfoList.Add(tmpInfo);
                }
                
            }
            adapterConInfoList = conInfoList.ToArray();
            bRet = true;
            
            return bRet;
        }
        
        
        /// <summary>
        /// Get information to see if there are multiple connections
        /// </summary>
        public static bool GetMultipleConnections(out MultipleConnectionsInfo[] multipleConnInfoList)
        {
            bool bFlag = false;
            multipleConnInfoList = null;
            AdapterConnectedInfo[] connectionInfoList = null;
            bool bGetConInfo = AdapterInfoManagement.GetAdapterConnectedInfo(out connectionInfoList);
            if (!bGetConInfo)
            {
                return bFlag;
            }

            DeviceManagement deviceMgr = new DeviceManagement();
            DeviceInfo[] devInfoList = deviceMgr.GetDeviceInfo();

            List<MultipleConnectionsInfo> mulConInfoList = new List<MultipleConnectionsInfo>();
            foreach (AdapterConnectedInfo conInfo in connectionInfoList)
            {                
                foreach (DeviceInfo devInfo in devInfoList)
                {
                    // Matching is by substring of the adapter description; the first device type
                    // that matches wins.
                    if (conInfo.AdapterName.Contains(devInfo.strDes))
                    {
                        MultipleConnectionsInfo mulConInfo = new MultipleConnectionsInfo();
                        mulConInfo.AdapterName = conInfo.AdapterName;
                        mulConInfo.ConnectionName = conInfo.ConnectionName;
                        mulConInfo.AdapterDeviceType = devInfo.deviceType;
                        mulConInfoList.Add(mulConInfo);
                        break;
                    }
                }

            }
            // Reports true only for two or more connected adapters of a known device type;
            // otherwise the out array stays null.
            if (mulConInfoList.Count > 1)
            {
                multipleConnInfoList = mulConInfoList.ToArray();
                bFlag = true;                
            }

            return bFlag; 
        }


        /// <summary>
        /// Get the information of adapter device type
        /// </summary>
        public static bool GetAdapterServiceInfo(out AdapterServiceInfo[] adapterTypeInfoList)
        {
            adapterTypeInfoList = null;

            bool bFlag = false;
            AdapterBaseInfo[] adapterBaseInfoList = null;
            bool bGetTypeInfo = AdapterInfoManagement.GetAdapterBaseInfo(out adapterBaseInfoList);
            if (!bGetTypeInfo)
            {
                return bFlag;
            }

            DeviceManagement deviceMgr = new DeviceManagement();
            DeviceInfo[] devInfoList = deviceMgr.GetDeviceInfo();

            List<AdapterServiceInfo> tmpServiceInfoList = new List<AdapterServiceInfo>();
            
            foreach (AdapterBaseInfo baseInfo in adapterBaseInfoList)
            {
                foreach (DeviceInfo devInfo in devInfoList)
                {
                    // Adapters that match no device are left out, so the result may be shorter
                    // than the adapter list.
                    if (baseInfo.AdapterName.Contains(devInfo.strDes))
                    {
                        AdapterServiceInfo serviceInfo = new AdapterServiceInfo();
                        serviceInfo.AdapterId = baseInfo.AdapterId;
                        serviceInfo.Type = devInfo.deviceType;
                        tmpServiceInfoList.Add(serviceInfo);
                        break;

                    }
                }

            }
            adapterTypeInfoList = tmpServiceInfoList.ToArray();
            bFlag = true;
            return bFlag;
        }              
    }
}

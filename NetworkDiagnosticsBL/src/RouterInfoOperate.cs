using System;
using NetworkDiagnosticsBL.Entities;
using NetworkDiagnosticsBL.Win32Apis;
using UPNPLib;

namespace NetworkDiagnosticsBL
{
    internal class RouterInfoOperate
    {
        private const string cnstDeviceType = "urn:schemas-upnp-org:device:InternetGatewayDevice:1";
        /// <summary>
        /// Passed as the flags argument of FindByType and CreateAsyncFind.
        /// </summary>
        private const uint initTimeOut = 0u;

        /// <summary>
        /// Get router information.
        /// </summary>
        public bool GetRouterInfoLowLevel(out NetworkDiagnosticsAPI.Entities.RouterInfo[] routerInfo)
        {
            bool bReturn = false;
            AdapterConnectedInfo[] infos;
            if (!AdapterInfoManagement.GetAdapterConnectedInfo(out infos))
            {
                // A failed adapter query gives false with a null array, which callers can tell
                // apart from the empty-array success below.
                routerInfo = null;
                return bReturn;
            }

            if (infos == null || infos.Length == 0)
            {
                routerInfo = new NetworkDiagnosticsAPI.Entities.RouterInfo[0];
                return bReturn = true;
            }

            int count = infos.Length;
            routerInfo = new NetworkDiagnosticsAPI.Entities.RouterInfo[count];
            for (int i = 0; i < count; i++)
            {
                routerInfo[i] = new NetworkDiagnosticsAPI.Entities.RouterInfo();
                routerInfo[i].ConnectionName = infos[i].ConnectionName;
                routerInfo[i].IpAddress = infos[i].GatewayAddress;
            }

            string mac;
            foreach (NetworkDiagnosticsAPI.Entities.RouterInfo info in routerInfo)
            {
                // A failed ARP lookup only blanks this entry's MAC; the method still returns true.
                if (ARPSender.SendARPMessage(info.IpAddress, "0.0.0.0", out mac))
                    info.MacAddress = mac;
                else
                    info.MacAddress = string.Empty;
            }
            return bReturn = true;
        }

        public bool GetRouterInfoHighLevel(ref NetworkDiagnosticsAPI.Entities.RouterInfo[] routerInfo)
        {
            bool bReturn = false;
            // Null or empty input counts as success, and because the parameter is passed by ref,
            // the caller receives the replacement empty array.
            if (routerInfo == null || routerInfo.Length == 0)
            {
                bReturn = true;
                routerInfo = new NetworkDiagnosticsAPI.Entities.RouterInfo[0];
                return bReturn;
            }

            //UPnP
            UPnPDeviceFinder finder;
            IUPnPDevices devices;
            try
            {
                finder = new UPnPDeviceFinder();
                devices = finder.FindByType(cnstDeviceType, initTimeOut);
            }
            catch
            {
                // Any exception while creating the finder or running the search makes the whole
                // call fail, leaving the entries unchanged.
                return bReturn = false;
            }

            int routerInfoCount = routerInfo.Length;
            NetworkDiagnosticsAPI.Entities.RouterInfo iterRouterInfo;
            for (int i = 0; i < routerInfoCount; i++)
            {
                iterRouterInfo = routerInfo[i];
                foreach (IUPnPDevice device in devices)
                {
                    if (device.PresentationURL != null && device.PresentationURL.ToLowerInvariant().Trim() == string.Concat("http://", iterRouterInfo.IpAddress, "/"))
                    {
                        iterRouterInfo.Manufacturer = device.ManufacturerName;
                        iterRouterInfo.ManufacturerURL = device.ManufacturerURL;
                        routerInfo[i] = iterRouterInfo;
                        break;
                    }
                }
                // Entries with no matching device, or a device that reports null values, end with
                // empty strings rather than nulls.
                if (iterRouterInfo.Manufacturer == null)
                {
                    iterRouterInfo.Manufacturer = string.Empty;
                }
                if (iterRouterInfo.ManufacturerURL == null)
                {
                    iterRouterInfo.ManufacturerURL = string.Empty;
                }
                routerInfo[i] = iterRouterInfo;
            }
            //UPnP
            return bReturn = true;
        }

        public bool GetRouterInfoHighLevelAsync(NetworkDiagnosticsAPI.Entities.RouterInfo[] routerInfo, NetworkDiagnosticsAPI.Entities.IGetRouterInfoCallBack callBack)
        {
            bool bReturn = false;
            if (routerInfo == null || routerInfo.Length == 0)
            {
                bReturn = true;
                // With nothing to look up, this reports success without starting a search or
                // calling callBack.
                routerInfo = new NetworkDiagnosticsAPI.Entities.RouterInfo[0];
                return bReturn;
            }

            int routerInfoCount = routerInfo.Length;
            //UpnP
            UPnPDeviceFinder finder;
            DeviceFinderCallBack nativeCallBack;
            int handle;
            try
            {
                finder = new UPnPDeviceFinder();
                nativeCallBack = new DeviceFinderCallBack(finder, routerInfoCount, routerInfo, callBack);
                handle = finder.CreateAsyncFind(cnstDeviceType, initTimeOut, nativeCallBack);
                // The handle is stored on the callback before StartAsyncFind, so it is already set
                // when the search begins.
                nativeCallBack.FindData = handle;
                finder.StartAsyncFind(handle);
            }
            catch
            {
                return bReturn = false;
            }
            // True means only that the search was started; results reach callBack later through
            // nativeCallBack.
            return bReturn = true;
        }
       
    }
}

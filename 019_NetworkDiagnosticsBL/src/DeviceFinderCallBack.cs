using System;
using UPNPLib;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsBL
{
    class DeviceFinderCallBack : IUPnPDeviceFinderCallback
    {
        private IUPnPDeviceFinder deviceFinder;
        private int connCount;
        private IUPnPDevice[] devices;
        private RouterInfo[] routerInfo;
        private IGetRouterInfoCallBack callBack;
        private int findData;
        public int FindData
        {
            get
            {
                return findData;
            }
            set
            {
                findData = value;
            }
        }

        public DeviceFinderCallBack(IUPnPDeviceFinder deviceFinder, int connCount,RouterInfo[] routerInfo,IGetRouterInfoCallBack callBack) 
        {
            this.deviceFinder = deviceFinder;
            this.connCount = connCount;
            this.routerInfo = routerInfo;
            this.callBack = callBack;
            this.devices = new UPnPDevice[connCount];
        }

        /// <summary>
        /// Replaces null manufacturer fields with empty strings, so FindComplete never receives
        /// nulls in those two fields.
        /// </summary>
        private void SetForUnfind()
        {
            foreach (RouterInfo info in this.routerInfo)
            {
                if (info.Manufacturer == null)
                {
                    info.Manufacturer = string.Empty;
                }
                if (info.ManufacturerURL == null)
                {
                    info.ManufacturerURL = string.Empty;
                }
            }
        }

        #region IUPnPDeviceFinderCallback 成员

        public void DeviceRemoved(int lFindData, string bstrUDN)
        {

        }

        public void DeviceAdded(int lFindData, UPnPDevice pDevice)
        {
            foreach (RouterInfo info in this.routerInfo)
            {
                // One device can match several RouterInfo entries that share an IP address, and
                // connCount then goes down once for each of them.
                if (pDevice.PresentationURL != null && pDevice.PresentationURL.ToLowerInvariant().Trim() == "http://" + info.IpAddress + "/")
                {
                    info.Manufacturer = pDevice.ManufacturerName;
                    info.ManufacturerURL = pDevice.ManufacturerURL;

                    this.connCount--;
                    if (this.connCount == 0)
                    {
                        SetForUnfind();
                        deviceFinder.CancelAsyncFind(this.findData);
                        callBack.FindComplete(this.routerInfo);
                    }
                }

            }
        }

        public void SearchComplete(int lFindData)
        {
            SetForUnfind();
            callBack.FindComplete(this.routerInfo);
        }

        #endregion
    }
}

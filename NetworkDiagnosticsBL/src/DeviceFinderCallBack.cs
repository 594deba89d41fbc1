/*
 * Receives UPnP device-finder callbacks and fills the caller's RouterInfo array with manufacturer
 * details, matching each found device to a router by its presentation URL. A countdown of
 * unmatched routers decides when to stop early. Either the countdown reaching zero or the finder's
 * own SearchComplete hands the same array to the IGetRouterInfoCallBack. Before that handoff, any
 * missing manufacturer field is set to an empty string.
 */
using System;
using UPNPLib;

using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsBL
{
    class DeviceFinderCallBack : IUPnPDeviceFinderCallback
    {
        private IUPnPDeviceFinder deviceFinder = null;
        private int connCount = 0;
        private IUPnPDevice[] devices = null;

        private RouterInfo[] routerInfo;
        private IGetRouterInfoCallBack callBack;

        private int findData = 0;
        /// <summary>
        /// Must be given the handle of the running search before devices arrive, because
        /// DeviceAdded passes it to CancelAsyncFind when every router has been matched.
        /// </summary>
        public int FindData
        {
            get 
            {
                return this.findData; 
            }
            set
            {
                this.findData = value;
            }
        }

        /// <summary>
        /// connCount is the number of routers still waiting for a match, so it should equal the
        /// number of entries in routerInfo. The array is filled in place, not copied.
        /// </summary>
        public DeviceFinderCallBack(IUPnPDeviceFinder deviceFinder, int connCount, RouterInfo[] routerInfo, IGetRouterInfoCallBack callBack)
        {
            this.deviceFinder = deviceFinder;
            this.connCount = connCount;
            this.routerInfo = routerInfo;
            this.callBack = callBack;

            devices = new UPnPDevice[connCount];
        }

        /// <summary>
        /// Routers that no device matched keep null fields; replacing them with empty strings means
        /// FindComplete never reports null manufacturer data.
        /// </summary>
        private void SetForUnfind()
        {
            foreach(var info in routerInfo)
            {
                if (info.Manufacturer == null) info.Manufacturer = string.Empty;
                if (info.ManufacturerURL == null) info.ManufacturerURL = string.Empty;
            }
        }

        #region IUPnPDeviceFinderCallback

        public void DeviceRemoved(int lFindData, string bstrUDN)
        {
        }

        public void DeviceAdded(int lFindData, UPnPDevice pDevice)
        {
            foreach (var info in routerInfo)
            {
                if (pDevice.PresentationURL != null && pDevice.PresentationURL.ToLowerInvariant().Trim() == "http://" + info.IpAddress + "/")
                {
                    info.Manufacturer = pDevice.ManufacturerName;
                    info.ManufacturerURL = pDevice.ManufacturerURL;

                    // One device whose URL matches two entries counts down twice.
                    connCount--;
                    if(connCount == 0)
                    {
                        SetForUnfind();

                        // Cancelling stops the finder once nothing is left to match, and the
                        // callback then gets the completed array.
                        deviceFinder.CancelAsyncFind(findData);
                        callBack.FindComplete(routerInfo);
                    }
                }
            }
        }

        public void SearchComplete(int lFindData)
        {
            SetForUnfind();
            callBack.FindComplete(routerInfo);
        }
        #endregion
    }
}

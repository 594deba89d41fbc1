/*
 * Declares the whole network diagnostics surface: checks, repairs and toggles for LAN, WLAN and
 * WWAN, proxy, IP address, DNS and DHCP, plus change events. Most members return a bool and hand
 * data back through out parameters; the AutoFix members return a long instead, which ErrorCode
 * converts from implicitly and whose constants are grouped by area.
 * INetworkDiagnosticsServiceContract repeats a subset of these signatures for other processes and
 * leaves out every event.
 */
using System;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsAPI
{
    /// <summary>
    /// This will be used to anlyze different networking status
    /// </summary>
    public interface INetworkDiagnosticsAPI
    {
        /// <summary>
        /// Internet Connectivity Diagnostics
        /// </summary>
        bool IsConnectedToInternet();
        bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo);
        /// <summary>
        /// Router Connectivity Diagnostics
        /// </summary>
        bool IsConnectedToRouter();
        bool GetNetworkAdpterInfo(out AdapterInfo[] adapterInfoList);
        bool GetRouterInfoSync(out RouterInfo[] routerInfo);
        /// <summary>
        /// The callback's FindComplete receives a RouterInfo array; across processes the callback
        /// is the service contract's callback channel.
        /// </summary>
        bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo);
        bool CheckProxySettingsAutoDetect();
        bool IsProxySettingsEnabled();
        bool IsProxyAddressSet();
        bool EnableProxySettings();
        bool DisableProxySettings();
        bool IsIPAddressValid();
        bool ReleaseIP();
        bool RenewIP();
        bool FlushDNSCache();
        bool LaunchWindowsNDUI();
        bool StartDHCPService();
        bool StartDNSService();
        bool IsServiceRunning(string serviceName);
        bool IsCablePlugIn();

        /// <summary>
        /// Raised with a WHSwitchStateArgs holding the switch state; no event here is part of the
        /// cross-process contract.
        /// </summary>
        event EventHandler<WHSwitchStateArgs> RegistryChangeEvent;

        long AutoFixNetworkIssues();

        bool IsLANExist();
        bool IsLANEnabled();
        bool EnableLAN();
        bool DisableLAN();
        long AutoFixLAN();
        bool IsWLANExist();
        bool IsWLANEnabled();
        bool EnableWLAN();
        bool DisableWLAN();
        bool GetWLANPowerState(out WLANPowerState wlanPowerState);
        bool TurnOnWLANPower();
        bool TurnOffWLANPower();
        bool ConnectToWLANNetwork(out string profileName);
        bool DisconnectToWLANNetwork();
        long AutoFixWLAN();

        bool IsWWANExist();
        bool IsWWANEnabled();
        bool EnableWWAN();
        bool DisableWWAN();
        bool GetWWANPowerState(out WWANPowerState wlanPowerState);
        bool TurnOnWWANPower();
        bool TurnOffWWANPower();
        bool ConnectToWWANNetwork();
        bool DisconnectToWWANNetwork();
        bool GetCellularDeviceType(out CellularDeviceType cellularDevType);
        bool IsWWANActivated();
        long AutoFixWWAN();

        bool IsWirelessHardwareSwitchOn();
        /// <summary>
        /// These two are also operations of the cross-process contract, while the two events below
        /// are not.
        /// </summary>
        bool InitializeConnectivityNotifications();
        bool FinalizeConnectivityNotifications();
        event EventHandler<ConnectivityChangedArgs> InternetConnectivityChanged;
        event EventHandler<ConnectivityChangedArgs> RouterConnectivityChanged;
    }
}

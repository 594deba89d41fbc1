/*
 * Each public member wraps a helper in Try, so a throw becomes false. The members that change the
 * machine first ask InAgent, then either run the helper here or pass through Agent to the agent's
 * WCF proxy. After InitializeConnectivityNotifications, each address change re-runs the internet
 * and router checks on a thread-pool thread. An event is raised only when a result differs from
 * the last one kept in _internetConnected or _routerConnected. The radio-switch event is fed by a
 * WLAN radio notification that the first add registers. The AutoFix methods chain checks and
 * repairs, stop at the first failure with its ErrorCode, and end by waiting for an address before
 * the internet check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using MbnApi;
using MiteVelToolkit.App;
using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;
using NetworkDiagnosticsBL.Entities;
using NetworkDiagnosticsBL.MobileBroadband;
using NetworkDiagnosticsBL.Wcf;
using NetworkDiagnosticsBL.Win32Apis;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The network diagnostics, joining the helpers of this assembly: connectivity detectors,
    /// adapter information, devices, Wi-Fi, mobile broadband, services and UPnP.
    /// The operations that change the machine (IP release and renew, the DHCP and DNS services,
    /// enabling and disabling devices) need the agent's rights: they run here in the agent (and in
    /// the consoles that run the services in process), and every other process hands them to the
    /// agent's service over WCF (NetworkDiagnosticsProxy); false when the agent can't be reached.
    /// The AutoFix methods are built on the other members and return an ErrorCode value.
    /// A Windows call that fails, or is missing, gives false like a failed check.
    /// </summary>
    [Export(typeof(INetworkDiagnosticsAPI))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NetworkDiagnosticsMgr : INetworkDiagnosticsAPI
    {
        /// <summary>How long the AutoFix methods wait for an adapter to get a valid address.</summary>
        private const int IP_ADDRESS_WAIT_SECONDS = 10;

        /// <summary>
        /// Windows' Network List Manager (netprofm), which knows each network's category; it is
        /// called by name (IDispatch). NLM_ENUM_NETWORK_CONNECTED lists the connected networks.
        /// </summary>
        [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
        private class NetworkListManager
        {
        }

        private const int NLM_ENUM_NETWORK_CONNECTED = 1;

        /// <summary>
        /// Shared by the LAN, WLAN and WWAN members; each of its calls reads the registry again, so
        /// no device list is kept between calls.
        /// </summary>
        private readonly DeviceManagement _devices = new DeviceManagement();
        /// <summary>
        /// Serves the WWAN power, connect and activation calls; TurnOffWWANPower goes to the Mobile
        /// Broadband API directly instead.
        /// </summary>
        private readonly MobileBroadbandMgr _mobileBroadband = new MobileBroadbandMgr();
        /// <summary>
        /// Guards _notifying and _switchStateChanged in the event's add and remove.
        /// </summary>
        private readonly object _sync = new object();
        private EventHandler<WHSwitchStateArgs> _switchStateChanged;
        private bool _notifying;
        /// <summary>
        /// These stay null until the first address change, so the first result of each check raises
        /// its event whether it is true or false.
        /// </summary>
        private bool? _internetConnected;
        private bool? _routerConnected;

        /// <summary>
        /// Both are raised on a thread-pool thread, not on the thread that subscribed.
        /// </summary>
        public event EventHandler<ConnectivityChangedArgs> InternetConnectivityChanged;
        public event EventHandler<ConnectivityChangedArgs> RouterConnectivityChanged;

        /// <summary>
        /// Raised with the wireless hardware switch's state when a wireless radio is switched. The
        /// first handler starts the WLAN radio notification.
        /// </summary>
        public event EventHandler<WHSwitchStateArgs> RegistryChangeEvent
        {
            add
            {
                lock (_sync)
                {
                    if (!_notifying)
                    {
                        // Registration runs under _sync, so two handlers added at once register
                        // one notification; a throw leaves _notifying false and a later add tries
                        // again.
                        _notifying = Try(() =>
                        {
                            WLANManagement.RegisterRadioNotification(OnRadioStateChanged);
                            return true;
                        });
                    }
                    // The handler is added even when registration failed; it then gets no calls
                    // until a later add registers.
                    _switchStateChanged += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    // Removing the last handler leaves the radio notification registered.
                    _switchStateChanged -= value;
                }
            }
        }

        #region helpers

        /// <summary>
        /// Every exception becomes false; method groups such as IPLease.ReleaseAll pass in directly
        /// as the Func&lt;bool&gt;.
        /// </summary>
        private static bool Try(Func<bool> call)
        {
            try
            {
                return call();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True where the operations that need the agent's rights run in process.</summary>
        private static bool InAgent
        {
            get
            {
                // Any other host value goes through Agent.
                VCHostProcess host = AppCore.HostProcess;
                return host == VCHostProcess.VCAgent || host == VCHostProcess.VCGUIConsole || host == VCHostProcess.VCCoreServiceConsole;
            }
        }

        /// <summary>Runs call on a proxy of the agent's service; false when the agent can't be reached.</summary>
        private static bool Agent(Func<NetworkDiagnosticsProxy, bool> call)
        {
            NetworkDiagnosticsProxy proxy = null;
            // On false the call is not made and there is no proxy to close.
            if (!NetworkDiagnosticsProxy.WaitForEvent(ref proxy))
            {
                return false;
            }
            try
            {
                bool result = call(proxy);
                // If Close throws, the catch aborts and the result becomes false even though the
                // call itself succeeded; a throwing call is aborted, since closing a faulted
                // channel would itself throw.
                proxy.Close();
                return result;
            }
            catch (Exception)
            {
                proxy.Abort();
                return false;
            }
        }

        private static bool IsValidIPv4(string address)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip) || ip.AddressFamily != AddressFamily.InterNetwork || ip.Equals(IPAddress.Any))
            {
                return false;
            }
            byte[] bytes = ip.GetAddressBytes();
            // 169.254.0.0/16 is what Windows gives itself when no DHCP server answers.
            return !(bytes[0] == 169 && bytes[1] == 254);
        }

        /// <summary>"001A2B3C4D5E" as "00:1A:2B:3C:4D:5E".</summary>
        private static string FormatMac(string mac)
        {
            if (string.IsNullOrEmpty(mac))
            {
                return string.Empty;
            }
            // Characters are taken in pairs, so an odd length drops the last one: "ABC" gives
            // "AB".
            return string.Join(":", Enumerable.Range(0, mac.Length / 2).Select(i => mac.Substring(i * 2, 2)));
        }

        private static NetworkCategory ToNetworkCategory(int nlmCategory)
        {
            // The numbers are the Network List Manager's category values (0 public, 1 private, 2
            // domain); any other value gives Unknown.
            switch (nlmCategory)
            {
                case 0:
                    return NetworkCategory.Public;
                case 1:
                    return NetworkCategory.Private;
                case 2:
                    // A domain network, which the earlier Windows call a work network.
                    return NetworkCategory.Work;
                default:
                    return NetworkCategory.Unknown;
            }
        }

        private void OnRadioStateChanged()
        {
            // The delegate is copied once, so a handler removed between the check and the call
            // can't turn it null.
            EventHandler<WHSwitchStateArgs> handler = _switchStateChanged;
            if (handler != null)
            {
                WHSwitchStateArgs args = new WHSwitchStateArgs();
                // The switch state is read again here rather than taken from the notification;
                // when it can't be read, it is reported as On.
                args.State = IsWirelessHardwareSwitchOn() ? WHSwitchState.WHSwitchStateOn : WHSwitchState.WHSwitchStateOff;
                handler(this, args);
            }
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // The checks can block on the network, so they run off the notifying thread; each
            // change queues its own pair of checks.
            ThreadPool.QueueUserWorkItem(delegate
            {
                // The internet is checked before the router, and each event fires only on a
                // change.
                Notify(InternetConnectivityChanged, ref _internetConnected, IsConnectedToInternet());
                Notify(RouterConnectivityChanged, ref _routerConnected, IsConnectedToRouter());
            });
        }

        private void Notify(EventHandler<ConnectivityChangedArgs> handler, ref bool? last, bool connected)
        {
            // A lifted comparison: null differs from both true and false. E.g. last true and
            // connected true raises nothing, while last null and connected false raises.
            if (last != connected)
            {
                // The new value is stored even with no subscriber, so a later subscriber hears
                // only later changes.
                last = connected;
                if (handler != null)
                {
                    ConnectivityChangedArgs args = new ConnectivityChangedArgs();
                    args.IsConnected = connected;
                    handler(this, args);
                }
            }
        }

        private void WaitForIPAddress()
        {
            // Stops as soon as an address is valid; at most ten checks and ten one-second sleeps,
            // so about ten seconds.
            for (int i = 0; i < IP_ADDRESS_WAIT_SECONDS && !IsIPAddressValid(); i++)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>The end of each AutoFix: once an address came, is the internet there?</summary>
        private long InternetResult()
        {
            WaitForIPAddress();
            return IsConnectedToInternet() ? ErrorCode.ConnectToInternetSuccess : ErrorCode.ConnectToInternetFailed;
        }

        #endregion

        #region connectivity

        public virtual bool IsConnectedToInternet()
        {
            // A new detector is made on each call, so no state carries over from one check to the
            // next.
            return Try(new InternetConnectivityDetector().IsConnected);
        }

        public virtual bool IsConnectedToRouter()
        {
            return Try(new GatewayConnectivityDetector().IsConnected);
        }

        public virtual bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo)
        {
            networkCategoryInfo = null;
            try
            {
                // The manager is created by its CLSID and driven through dynamic, so names bind at
                // run time. A failing call returns false and leaves networkCategoryInfo null.
                dynamic networkListManager = new NetworkListManager();
                List<NetworkCategoryInfo> categories = new List<NetworkCategoryInfo>();
                // Only connected networks are listed; with none, the result is an empty array and
                // true.
                foreach (dynamic network in networkListManager.GetNetworks(NLM_ENUM_NETWORK_CONNECTED))
                {
                    NetworkCategoryInfo info = new NetworkCategoryInfo();
                    info.ConnectionName = (string)network.GetName();
                    info.Category = ToNetworkCategory((int)network.GetCategory());
                    categories.Add(info);
                }
                networkCategoryInfo = categories.ToArray();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual bool InitializeConnectivityNotifications()
        {
            // Removing the handler first means repeated initialization subscribes only once, so
            // events don't fire twice.
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            return true;
        }

        public virtual bool FinalizeConnectivityNotifications()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            return true;
        }

        #endregion

        #region adapters and router

        public virtual bool GetNetworkAdpterInfo(out AdapterInfo[] adapterInfoList)
        {
            adapterInfoList = null;
            AdapterBaseInfo[] baseInfoList;
            // This is the only call that can fail the method; the service and driver details are
            // filled as far as they can be read.
            if (!AdapterInfoManagement.GetAdapterBaseInfo(out baseInfoList))
            {
                return false;
            }
            AdapterServiceInfo[] serviceInfoList = null;
            // The return value is ignored; a null list makes every adapter's type Unknown.
            Try(() => AdapterInfoManagement.GetAdapterServiceInfo(out serviceInfoList));

            List<AdapterInfo> adapters = new List<AdapterInfo>();
            foreach (AdapterBaseInfo baseInfo in baseInfoList)
            {
                AdapterInfo info = new AdapterInfo();
                info.ConnectionName = baseInfo.ConnectionName;
                info.AdapterName = baseInfo.AdapterName;
                info.MacAddress = FormatMac(baseInfo.MAC);
                info.IPv4Address = baseInfo.IPv4Address;
                info.IPv6Address = baseInfo.IPv6Address;
                // The status comes as text, so it is compared with the enum name "Up".
                info.ConnectionState = baseInfo.OperationStatus == OperationalStatus.Up.ToString();
                // Matched by AdapterId; an adapter with no service entry gets ConnectionType
                // "Unknown".
                AdapterServiceInfo serviceInfo = serviceInfoList == null ? null : serviceInfoList.FirstOrDefault(s => s.AdapterId == baseInfo.AdapterId);
                info.ConnectionType = (serviceInfo == null ? DeviceType.Unknown : serviceInfo.Type).ToString();
                string version = string.Empty, provider = string.Empty;
                // Driver details are looked up by adapter name; when the lookup throws, version
                // and publisher stay empty.
                Try(() => AdapterInfoManagement.GetAdapterDriverInfo(baseInfo.AdapterName, out version, out provider));
                info.DriverVersion = version;
                info.DriverPublisher = provider;
                adapters.Add(info);
            }
            adapterInfoList = adapters.ToArray();
            return true;
        }

        public virtual bool GetRouterInfoSync(out RouterInfo[] routerInfo)
        {
            routerInfo = null;
            try
            {
                RouterInfoOperate routerInfoOperate = new RouterInfoOperate();
                // The high-level step runs only after the low-level one succeeded, and it fills
                // the same array by ref.
                return routerInfoOperate.GetRouterInfoLowLevel(out routerInfo) && routerInfoOperate.GetRouterInfoHighLevel(ref routerInfo);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo)
        {
            routerInfo = null;
            try
            {
                RouterInfoOperate routerInfoOperate = new RouterInfoOperate();
                // Unlike the sync form, the high-level step is handed routerInfo and callBack
                // instead of filling the array by ref.
                return routerInfoOperate.GetRouterInfoLowLevel(out routerInfo) && routerInfoOperate.GetRouterInfoHighLevelAsync(routerInfo, callBack);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual bool IsCablePlugIn()
        {
            return Try(new CablePlugin().IsCablePlugin);
        }

        #endregion

        #region proxy

        public virtual bool CheckProxySettingsAutoDetect()
        {
            return Try(ProxySettings.IsAutoDetect);
        }

        public virtual bool IsProxySettingsEnabled()
        {
            return Try(ProxySettings.IsEnabled);
        }

        public virtual bool IsProxyAddressSet()
        {
            return Try(ProxySettings.IsAddressSet);
        }

        public virtual bool EnableProxySettings()
        {
            return Try(() => ProxySettings.SetEnabled(true));
        }

        public virtual bool DisableProxySettings()
        {
            return Try(() => ProxySettings.SetEnabled(false));
        }

        #endregion

        #region IP, DNS and services

        /// <summary>True when a connected adapter has an IPv4 address of its own (not 0.0.0.0 or 169.254.x.x).</summary>
        public virtual bool IsIPAddressValid()
        {
            AdapterConnectedInfo[] adapterConInfoList;
            // False both when the adapter list can't be read and when no connected adapter has a
            // valid address.
            return AdapterInfoManagement.GetAdapterConnectedInfo(out adapterConInfoList)
                && adapterConInfoList.Any(a => IsValidIPv4(a.IPv4Address));
        }

        public virtual bool ReleaseIP()
        {
            // In the agent the lease helper runs here; elsewhere the agent does it, and an agent
            // that can't be reached gives false without any local attempt.
            return InAgent ? Try(IPLease.ReleaseAll) : Agent(proxy => proxy.ReleaseIP());
        }

        public virtual bool RenewIP()
        {
            return InAgent ? Try(IPLease.RenewAll) : Agent(proxy => proxy.RenewIP());
        }

        public virtual bool FlushDNSCache()
        {
            // Runs in process in every host, unlike release and renew.
            return Try(new DNSAPI().FlushDNSCache);
        }

        public virtual bool LaunchWindowsNDUI()
        {
            return Try(WindowsNDMgr.LaunchWindowsNDUI);
        }

        public virtual bool StartDHCPService()
        {
            // The DHCP and DNS services are started by the agent outside it, while
            // IsServiceRunning reads in process in every host.
            return InAgent ? Try(ServiceOperation.StartDHCPService) : Agent(proxy => proxy.StartDHCPService());
        }

        public virtual bool StartDNSService()
        {
            return InAgent ? Try(ServiceOperation.StartDNSService) : Agent(proxy => proxy.StartDNSService());
        }

        public virtual bool IsServiceRunning(string serviceName)
        {
            return Try(() => ServiceOperation.IsServiceRunning(serviceName));
        }

        #endregion

        #region LAN

        public virtual bool IsLANExist()
        {
            return Try(() => _devices.Exists(DeviceType.LAN));
        }

        public virtual bool IsLANEnabled()
        {
            // True when any present device of the kind reads as enabled; existence and state are
            // read in process in every host, and only enabling and disabling go to the agent.
            return Try(() => _devices.IsEnabled(DeviceType.LAN));
        }

        public virtual bool EnableLAN()
        {
            return InAgent ? Try(() => _devices.ChangeState(DeviceType.LAN, true)) : Agent(proxy => proxy.EnableLAN());
        }

        public virtual bool DisableLAN()
        {
            return InAgent ? Try(() => _devices.ChangeState(DeviceType.LAN, false)) : Agent(proxy => proxy.DisableLAN());
        }

        #endregion

        #region WLAN

        public virtual bool IsWLANExist()
        {
            return Try(() => _devices.Exists(DeviceType.WLAN));
        }

        public virtual bool IsWLANEnabled()
        {
            return Try(() => _devices.IsEnabled(DeviceType.WLAN));
        }

        public virtual bool EnableWLAN()
        {
            return InAgent ? Try(() => _devices.ChangeState(DeviceType.WLAN, true)) : Agent(proxy => proxy.EnableWLAN());
        }

        public virtual bool DisableWLAN()
        {
            return InAgent ? Try(() => _devices.ChangeState(DeviceType.WLAN, false)) : Agent(proxy => proxy.DisableWLAN());
        }

        /// <summary>The software radio's state: On when a wireless radio is switched on.</summary>
        public virtual bool GetWLANPowerState(out WLANPowerState wlanPowerState)
        {
            wlanPowerState = WLANPowerState.WLANPowerStateUnknown;
            bool softwareOn = false, hardwareOn;
            // Only the software radio decides; a hardware switch that is off still shows On here
            // when the software radio is on.
            if (!Try(() => WLANManagement.GetRadioState(out softwareOn, out hardwareOn)))
            {
                return false;
            }
            wlanPowerState = softwareOn ? WLANPowerState.WLANPowerStateOn : WLANPowerState.WLANPowerStateOff;
            return true;
        }

        public virtual bool TurnOnWLANPower()
        {
            return Try(() => WLANManagement.SetSoftwareRadio(true));
        }

        public virtual bool TurnOffWLANPower()
        {
            return Try(() => WLANManagement.SetSoftwareRadio(false));
        }

        public virtual bool ConnectToWLANNetwork(out string profileName)
        {
            string profile = null;
            // Copied through a local, because an out parameter can't be captured in a lambda;
            // profileName is null when the call throws.
            bool done = Try(() => WLANManagement.Connect(out profile));
            profileName = profile;
            return done;
        }

        public virtual bool DisconnectToWLANNetwork()
        {
            return Try(WLANManagement.Disconnect);
        }

        /// <summary>
        /// False only when a wireless radio is known to be switched off by hardware; with no
        /// wireless interface there is no switch to wait for.
        /// </summary>
        public virtual bool IsWirelessHardwareSwitchOn()
        {
            bool softwareOn, hardwareOn = true;
            try
            {
                // A false read and a throw both give true, so the radio event reports On when the
                // switch can't be read.
                if (!WLANManagement.GetRadioState(out softwareOn, out hardwareOn))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return true;
            }
            return hardwareOn;
        }

        #endregion

        #region WWAN

        public virtual bool IsWWANExist()
        {
            return Try(() => _devices.Exists(DeviceType.WWAN));
        }

        public virtual bool IsWWANEnabled()
        {
            return Try(() => _devices.IsEnabled(DeviceType.WWAN));
        }

        public virtual bool EnableWWAN()
        {
            return InAgent ? Try(() => _devices.ChangeState(DeviceType.WWAN, true)) : Agent(proxy => proxy.EnableWWAN());
        }

        public virtual bool DisableWWAN()
        {
            return InAgent ? Try(() => _devices.ChangeState(DeviceType.WWAN, false)) : Agent(proxy => proxy.DisableWWAN());
        }

        /// <summary>The modem's software radio: On or Off; false without a modem.</summary>
        public virtual bool GetWWANPowerState(out WWANPowerState wlanPowerState)
        {
            wlanPowerState = WWANPowerState.WWANPowerStateUnknown;
            bool radioOn = false;
            if (!Try(() =>
            {
                // Existence is asked twice; with no modem radioOn stays false, the lambda returns
                // false, and the state stays Unknown.
                radioOn = _mobileBroadband.IsWWANDeviceExist() && _mobileBroadband.IsWWANSoftwareRadioOn();
                return _mobileBroadband.IsWWANDeviceExist();
            }))
            {
                return false;
            }
            wlanPowerState = radioOn ? WWANPowerState.WWANPowerStateOn : WWANPowerState.WWANPowerStateOff;
            return true;
        }

        /// <summary>Asks the modem to switch its radio on; true when there is a modem to ask.</summary>
        public virtual bool TurnOnWWANPower()
        {
            return Try(() =>
            {
                if (!_mobileBroadband.IsWWANDeviceExist())
                {
                    return false;
                }
                _mobileBroadband.TurnOnWWANSoftwareRadio();
                return true;
            });
        }

        public virtual bool TurnOffWWANPower()
        {
            return Try(() =>
            {
                // Unlike TurnOnWWANPower, this asks the Mobile Broadband API directly, and only
                // the first interface listed is switched off.
                Array interfaces = ((IMbnInterfaceManager)new MbnInterfaceManager()).GetInterfaces() as Array;
                IMbnRadio radio = interfaces != null && interfaces.Length > 0 ? interfaces.GetValue(0) as IMbnRadio : null;
                uint requestId;
                if (radio == null)
                {
                    return false;
                }
                // The request is asynchronous and requestId is not followed, so true means only
                // that the request was sent.
                radio.SetSoftwareRadioState(MBN_RADIO.MBN_RADIO_OFF, out requestId);
                return true;
            });
        }

        public virtual bool ConnectToWWANNetwork()
        {
            return Try(_mobileBroadband.ConnectToWWANNetwork);
        }

        public virtual bool DisconnectToWWANNetwork()
        {
            return Try(_mobileBroadband.DisconnectMobileBroadband);
        }

        public virtual bool GetCellularDeviceType(out CellularDeviceType cellularDevType)
        {
            CellularDeviceType type = CellularDeviceType.Unknown;
            bool done = Try(() => _mobileBroadband.GetCellularDeviceType(out type));
            cellularDevType = type;
            return done;
        }

        public virtual bool IsWWANActivated()
        {
            return Try(_mobileBroadband.IsWWANActivated);
        }

        #endregion

        #region AutoFix

        /// <summary>Gets the wired adapter on line: the device enabled, the cable in, an address.</summary>
        public virtual long AutoFixLAN()
        {
            // A missing device reports EnableLANFailed, as there is nothing to enable.
            if (!IsLANExist())
            {
                return ErrorCode.EnableLANFailed;
            }
            if (!IsLANEnabled())
            {
                if (!EnableLAN())
                {
                    return ErrorCode.EnableLANFailed;
                }
                // The wait happens only after enabling; an adapter that is already enabled goes
                // straight to the cable check.
                WaitForIPAddress();
            }
            if (!IsCablePlugIn())
            {
                return ErrorCode.CableNotPlugIn;
            }
            return InternetResult();
        }

        /// <summary>
        /// Gets the wireless adapter on line: the device enabled, its radio on, connected to a known
        /// network. The hardware switch is the user's to turn on.
        /// </summary>
        public virtual long AutoFixWLAN()
        {
            // The device is enabled only when it exists and reads as disabled; a missing device
            // and a failed enable both give EnableWLANFailed.
            if (!IsWLANExist() || (!IsWLANEnabled() && !EnableWLAN()))
            {
                return ErrorCode.EnableWLANFailed;
            }
            WLANPowerState powerState;
            if (!GetWLANPowerState(out powerState))
            {
                return ErrorCode.GetWLANPowerStateFailed;
            }
            // After a successful read the state is On or Off, never Unknown, so only Off leads to
            // TurnOnWLANPower.
            if (powerState != WLANPowerState.WLANPowerStateOn && !TurnOnWLANPower())
            {
                return ErrorCode.TurnOnWLANPowerFailed;
            }
            string profileName;
            if (!ConnectToWLANNetwork(out profileName))
            {
                return ErrorCode.ConnectToWLANNetworkFailed;
            }
            return InternetResult();
        }

        /// <summary>
        /// Gets the mobile-broadband modem on line: the device enabled, its radio on, the
        /// subscription activated, connected with its profile.
        /// </summary>
        public virtual long AutoFixWWAN()
        {
            if (!IsWWANExist() || (!IsWWANEnabled() && !EnableWWAN()))
            {
                return ErrorCode.EnableWWANFailed;
            }
            WWANPowerState powerState;
            if (!GetWWANPowerState(out powerState))
            {
                return ErrorCode.GetWWANPowerStateFailed;
            }
            if (powerState != WWANPowerState.WWANPowerStateOn && !TurnOnWWANPower())
            {
                return ErrorCode.TurnOnWWANPowerFailed;
            }
            // Activation is checked after the radio is on and before the connection is made.
            if (!IsWWANActivated())
            {
                return ErrorCode.WWANDeviceIsNotActived;
            }
            if (!ConnectToWWANNetwork())
            {
                return ErrorCode.ConnectToWWANNetworkFailed;
            }
            return InternetResult();
        }

        /// <summary>
        /// The general repairs: a proxy switched on with no address is switched off, the DHCP
        /// client runs, the address is released and renewed, the DNS client runs and its cache is
        /// flushed.
        /// </summary>
        public virtual long AutoFixNetworkIssues()
        {
            // Only a proxy that is switched on with no address is switched off; a failure to
            // switch it off is ignored and the repairs go on.
            if (IsProxySettingsEnabled() && !IsProxyAddressSet())
            {
                DisableProxySettings();
            }
            if (!StartDHCPService())
            {
                return ErrorCode.StartDHCPServiceFailed;
            }
            // A failed release is ignored, and only the renew decides; e.g. if ReleaseIP gives
            // false and RenewIP gives true, the method goes on to the DNS step.
            ReleaseIP();
            if (!RenewIP())
            {
                return ErrorCode.RenewIPFailed;
            }
            if (!StartDNSService())
            {
                return ErrorCode.StartDNSServiceFailed;
            }
            if (!FlushDNSCache())
            {
                return ErrorCode.FlushDNSCacheFailed;
            }
            // Reached only when every earlier step succeeded; the result then depends on an
            // address arriving and the internet check.
            return InternetResult();
        }

        #endregion
    }
}

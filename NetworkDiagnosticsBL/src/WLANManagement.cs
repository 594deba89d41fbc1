/*
 * Drives the wireless interfaces through the Native Wifi API. Each public operation other than
 * RegisterRadioNotification runs inside WithInterfaces, which opens a client handle, enumerates
 * the interfaces, runs a lambda with both, and closes the handle even when the lambda throws.
 * Native buffers returned by enumeration, queries and network lists are copied into managed arrays
 * and released with WlanFreeMemory in finally blocks. Radio state is handled per PHY:
 * SetSoftwareRadio first reads the PHY indices of each interface, then writes one state for each
 * index. The notification registration holds its own handle and delegate in static fields.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using W = NetworkDiagnosticsBL.NativeWiFiAPIWrapper;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The wireless LAN interfaces through the Native Wifi API (NativeWiFiAPIWrapper): their radio
    /// (the software switch and the hardware switch), connecting to a known network, disconnecting,
    /// and the radio-state notification.
    /// </summary>
    static class WLANManagement
    {
        /// <summary>Kept referenced while registered, since native code calls it.</summary>
        private static W.WlanNotificationCallbackDelegate _notificationCallback;
        /// <summary>
        /// Kept open after registration, since closing a client handle also ends the notifications
        /// registered on it.
        /// </summary>
        private static IntPtr _notificationHandle = IntPtr.Zero;

        private static IntPtr OpenHandle()
        {
            uint version;
            IntPtr handle = IntPtr.Zero;
            // A failure here throws, so every public method except RegisterRadioNotification's
            // callback can raise InvalidOperationException when the service is unavailable.
            if (W.WlanOpenHandle(W.WLAN_API_VERSION_2_0, IntPtr.Zero, out version, ref handle) != W.ERROR_SUCCESS)
            {
                throw new InvalidOperationException("The WLAN service can't be opened.");
            }
            return handle;
        }

        private static W.WLAN_INTERFACE_INFO[] GetInterfaces(IntPtr handle)
        {
            IntPtr list = IntPtr.Zero;
            if (W.WlanEnumInterfaces(handle, IntPtr.Zero, ref list) != W.ERROR_SUCCESS)
            {
                // A failed enumeration looks like no interfaces at all, so GetRadioState,
                // SetSoftwareRadio, Connect and Disconnect all return false.
                return new W.WLAN_INTERFACE_INFO[0];
            }
            try
            {
                // The structures are copied out before the finally frees the native list.
                return new W.WLAN_INTERFACE_INFO_LIST(list).InterfaceInfo;
            }
            finally
            {
                W.WlanFreeMemory(list);
            }
        }

        /// <summary>Opens a handle, runs call on it with the interfaces, and closes it.</summary>
        private static T WithInterfaces<T>(Func<IntPtr, W.WLAN_INTERFACE_INFO[], T> call)
        {
            IntPtr handle = OpenHandle();
            try
            {
                // The interfaces are enumerated before call runs, and the handle is closed when it
                // returns, so call must not keep the handle.
                return call(handle, GetInterfaces(handle));
            }
            finally
            {
                W.WlanCloseHandle(handle, IntPtr.Zero);
            }
        }

        /// <summary>The radio state of each PHY of an interface (WLAN_RADIO_STATE).</summary>
        private static W.WLAN_PHY_RADIO_STATE[] GetRadioStates(IntPtr handle, Guid interfaceGuid)
        {
            uint size;
            IntPtr data = IntPtr.Zero;
            if (W.WlanQueryInterface(handle, ref interfaceGuid, W.WLAN_INTF_OPCODE.wlan_intf_opcode_radio_state,
                IntPtr.Zero, out size, ref data, IntPtr.Zero) != W.ERROR_SUCCESS)
            {
                return new W.WLAN_PHY_RADIO_STATE[0];
            }
            try
            {
                // The buffer holds a 32-bit count followed by the entries, hence the 4-byte skip;
                // with a 12-byte entry, entry i = 1 starts at offset 4 + 12 = 16.
                int count = Marshal.ReadInt32(data);
                int entrySize = Marshal.SizeOf(typeof(W.WLAN_PHY_RADIO_STATE));
                return Enumerable.Range(0, count)
                    .Select(i => (W.WLAN_PHY_RADIO_STATE)Marshal.PtrToStructure(new IntPtr(data.ToInt64() + 4 + i * entrySize), typeof(W.WLAN_PHY_RADIO_STATE)))
                    .ToArray();
            }
            finally
            {
                W.WlanFreeMemory(data);
            }
        }

        /// <summary>
        /// Whether the radios are on, by software and by hardware switch, over all interfaces;
        /// false when there is no wireless interface.
        /// </summary>
        public static bool GetRadioState(out bool softwareOn, out bool hardwareOn)
        {
            // SelectMany flattens the PHYs of all interfaces into one array; an interface whose
            // query fails adds none.
            W.WLAN_PHY_RADIO_STATE[] states = WithInterfaces((handle, interfaces) =>
                interfaces.SelectMany(i => GetRadioStates(handle, i.InterfaceGuid)).ToArray());
            // Any single PHY that is on makes the flag true, so one PHY on and one off reads as
            // on.
            softwareOn = states.Any(s => s.dot11SoftwareRadioState == W.DOT11_RADIO_STATE.dot11_radio_state_on);
            hardwareOn = states.Any(s => s.dot11HardwareRadioState == W.DOT11_RADIO_STATE.dot11_radio_state_on);
            // The out flags are already false when no state came back, so an empty result gives
            // false for all three.
            return states.Length > 0;
        }

        /// <summary>Turns the software radio of every PHY on or off; true when all were set.</summary>
        public static bool SetSoftwareRadio(bool on)
        {
            return WithInterfaces((handle, interfaces) =>
            {
                // Starts false only when there are no interfaces; the &= below then turns it false
                // on any failed set, yet the loop still tries the remaining PHYs.
                bool done = interfaces.Length > 0;
                foreach (W.WLAN_INTERFACE_INFO wlan in interfaces)
                {
                    Guid guid = wlan.InterfaceGuid;
                    foreach (W.WLAN_PHY_RADIO_STATE current in GetRadioStates(handle, guid))
                    {
                        // Only the PHY index and the software state are filled in; the hardware
                        // state stays at its default.
                        W.WLAN_PHY_RADIO_STATE state = new W.WLAN_PHY_RADIO_STATE();
                        state.dwPhyIndex = current.dwPhyIndex;
                        state.dot11SoftwareRadioState = on ? W.DOT11_RADIO_STATE.dot11_radio_state_on : W.DOT11_RADIO_STATE.dot11_radio_state_off;
                        // A fresh unmanaged buffer for each PHY, freed in the finally even if the
                        // set throws.
                        IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(state));
                        try
                        {
                            // fDeleteOld is false because the buffer is new and holds nothing to
                            // release.
                            Marshal.StructureToPtr(state, data, false);
                            done &= W.WlanSetInterface(handle, ref guid, W.WLAN_INTF_OPCODE.wlan_intf_opcode_radio_state,
                                (uint)Marshal.SizeOf(state), data, IntPtr.Zero) == W.ERROR_SUCCESS;
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(data);
                        }
                    }
                }
                return done;
            });
        }

        /// <summary>
        /// Connects an interface to the available network with a stored profile and the best
        /// signal, unless one is connected already; profileName is that network's profile. The
        /// connection completes after this returns.
        /// </summary>
        public static bool Connect(out string profileName)
        {
            // An out parameter cannot be captured by a lambda, so the profile is collected in this
            // local and copied out after.
            string connectedProfile = null;
            bool done = WithInterfaces((handle, interfaces) =>
            {
                foreach (W.WLAN_INTERFACE_INFO wlan in interfaces)
                {
                    IntPtr list;
                    // An interface whose list cannot be read is skipped, not treated as a failure.
                    if (W.WlanGetAvailableNetworkList(handle, wlan.InterfaceGuid, 0, IntPtr.Zero, out list) != W.ERROR_SUCCESS)
                    {
                        continue;
                    }
                    W.WLAN_AVAILABLE_NETWORK[] networks;
                    try
                    {
                        networks = new W.WLAN_AVAILABLE_NETWORK_LIST(list).Networks;
                    }
                    finally
                    {
                        W.WlanFreeMemory(list);
                    }
                    // Keeps networks that have a stored profile and are connectable, puts a
                    // connected one first, then orders by signal: a connected network at 40
                    // outranks an unconnected one at 90.
                    W.WLAN_AVAILABLE_NETWORK[] known = networks
                        .Where(n => (n.dwFlags & W.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_HAS_PROFILE) != 0 && n.bNetworkConnectable)
                        .OrderByDescending(n => (n.dwFlags & W.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_CONNECTED) != 0)
                        .ThenByDescending(n => n.wlanSignalQuality)
                        .ToArray();
                    if (known.Length == 0)
                    {
                        continue;
                    }
                    // Set before the connect attempt, so it keeps this profile even when
                    // WlanConnect fails and no later interface succeeds.
                    connectedProfile = known[0].strProfileName;
                    if ((known[0].dwFlags & W.AVAILABLE_NETWORK_FLAGS.WLAN_AVAILABLE_NETWORK_CONNECTED) != 0)
                    {
                        // Returning from the lambda ends the loop, so later interfaces are not
                        // touched.
                        return true;
                    }
                    W.WLAN_CONNECTION_PARAMETERS parameters = new W.WLAN_CONNECTION_PARAMETERS();
                    // Profile mode connects using the stored profile named below.
                    parameters.wlanConnectionMode = W.WLAN_CONNECTION_MODE.wlan_connection_mode_profile;
                    parameters.profile = known[0].strProfileName;
                    parameters.dot11BssType = known[0].dot11BssType;
                    // A refused request moves on to the next interface.
                    if (W.WlanConnect(handle, wlan.InterfaceGuid, ref parameters, IntPtr.Zero) == W.ERROR_SUCCESS)
                    {
                        return true;
                    }
                }
                return false;
            });
            profileName = connectedProfile;
            return done;
        }

        /// <summary>Disconnects every connected interface; true when each of them was.</summary>
        public static bool Disconnect()
        {
            return WithInterfaces((handle, interfaces) =>
            {
                W.WLAN_INTERFACE_INFO[] connected = interfaces.Where(i => i.isState == W.WLAN_INTERFACE_STATE.wlan_interface_state_connected).ToArray();
                // No connected interface gives false; All stops at the first failed disconnect, so
                // later interfaces are left connected.
                return connected.Length > 0 && connected.All(i => W.WlanDisconnect(handle, i.InterfaceGuid, IntPtr.Zero) == W.ERROR_SUCCESS);
            });
        }

        /// <summary>
        /// Calls radioStateChanged whenever an interface's radio is switched, by software or
        /// hardware. The registration lasts as long as the process.
        /// </summary>
        public static void RegisterRadioNotification(Action radioStateChanged)
        {
            W.WLAN_NOTIFICATION_SOURCE previous;
            // The delegate is stored in the static field before registering, so it stays
            // referenced; it reacts only to the MSM radio-state-change code.
            _notificationCallback = delegate(ref W.WLAN_NOTIFICATION_DATA data, IntPtr context)
            {
                if (data.notificationSource == W.WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_MSM
                    && data.notificationCode == (uint)W.WLAN_NOTIFICATION_MSM.wlan_notification_msm_radio_state_change)
                {
                    radioStateChanged();
                }
            };
            _notificationHandle = OpenHandle();
            // true asks the service to drop duplicate notifications; only the MSM source is
            // registered, so no other source reaches the callback.
            W.WlanRegisterNotification(_notificationHandle, W.WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_MSM, true,
                _notificationCallback, IntPtr.Zero, IntPtr.Zero, out previous);
        }
    }
}

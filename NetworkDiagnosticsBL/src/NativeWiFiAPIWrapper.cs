using System;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Wrapper of Native Wifi API. This Wrapper is used to customized struct and method
    /// in API so it is easy for NetworkDiagnostics to call API as the need.
    /// You can change it as you need.
    /// </summary>
    class NativeWiFiAPIWrapper
    {
        #region Constants

        /// <summary>
        /// Windows XP or Wireless LAN Service Pack 2 and later WI-FI ClientAPIVersion
        /// </summary>
        public const UInt32 WLAN_API_XP_VERSION = 1;

        /// <summary>
        /// Windows Vista Wi-Fi ClientAPIVersion.
        /// </summary>
        public const UInt32 WLAN_API_VERSION_2_0 = 2;

        /// <summary>
        /// The function was successful
        /// </summary>
        public const uint ERROR_SUCCESS = 0;
        #endregion

        #region Native Method

        /// <summary>
        /// The negotiated version comes back through pdwNegotiatedVersion. The handle written to
        /// phClientHandle must later be passed to WlanCloseHandle.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern UInt32 WlanOpenHandle(UInt32 dwClientVersion, IntPtr pReserved,
            out UInt32 pdwNegotiatedVersion, ref IntPtr phClientHandle);

        /// <summary>
        /// Closes a handle from WlanOpenHandle. Call it once per opened handle, after the last API
        /// call that uses it.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern UInt32 WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        /// <summary>
        /// On success ppInterfaceList points to native memory holding a WLAN_INTERFACE_INFO_LIST.
        /// Read it with the WLAN_INTERFACE_INFO_LIST constructor, then release it with
        /// WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern UInt32 WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved,
            ref IntPtr ppInterfaceList);

        /// <summary>
        /// Releases buffers returned by the enumeration and query functions. Copy the data into
        /// managed structs before calling this, because the pointer is not usable afterwards.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern void WlanFreeMemory(IntPtr pmemory);

        /// <summary>
        /// ppData receives a buffer allocated by the API, and ulDataSize gives its size in bytes.
        /// What the buffer holds depends on Opcode, and it must be freed with WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern UInt32 WlanQueryInterface([In]IntPtr hClientHandle, [In] ref Guid InterfaceGuid,
            WLAN_INTF_OPCODE Opcode, IntPtr pReserved, out UInt32 ulDataSize, ref IntPtr ppData,
            IntPtr pWlanOpcodeValueType);


        /// <summary>
        /// pData must point to dwDataSize bytes laid out as the opcode expects; for example a
        /// WLAN_PHY_RADIO_STATE for wlan_intf_opcode_radio_state.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern UInt32 WlanSetInterface(
            [In] IntPtr hClientHandle,
            [In] ref Guid pInterfaceGuid,
             [In] WLAN_INTF_OPCODE oPCODE,
              [In] UInt32 dwDataSize,
             [In] IntPtr pData,
             [In, Out] IntPtr pReserved
         );

        /// <summary>
        /// Retrieves the list of available networks on a wireless LAN interface.
        /// </summary>
        /// <param name="hClientHandle">The handle to an open connection to the server.</param>
        /// <param name="interfaceGuid">The GUID of the interface.</param>
        /// <param name="flags">Options for which networks to retrieve.</param>
        /// <param name="reservedPtr">Reserved for future use.</param>
        /// <param name="availableNetworkListPtr">
        /// Receives a pointer to a WLAN_AVAILABLE_NETWORK_LIST structure that contains the list of networks. You must free the returned list by passing the pointer to the WlanFreeMemory function.
        /// </param>
        /// <returns>
        /// If the function succeeds, the function returns ERROR_SUCCESS.
        /// If the function fails, the function returns a system error code.
        /// </returns>
        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern UInt32 WlanGetAvailableNetworkList([In] IntPtr hClientHandle, [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
        [In] WlanGetAvailableNetworkFlags flags, [In, Out] IntPtr reservedPtr, out IntPtr availableNetworkListPtr);

        /// <summary>
        /// connectionParameters is passed by reference so the native side reads the struct in
        /// place. Its string and pointer fields are marshaled only for the duration of the call.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanConnect(
            [In] IntPtr clientHandle,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
            [In] ref WLAN_CONNECTION_PARAMETERS connectionParameters,
            IntPtr pReserved
        );

        /// <summary>
        /// Disconnects the interface with the given GUID. The result is a system error code, with
        /// ERROR_SUCCESS on success.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanDisconnect(
            [In] IntPtr clientHandle,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
            IntPtr pReserved
        );

        /// <summary>
        /// funcCallback is called from a native thread. The delegate passed here must stay
        /// referenced by managed code for as long as the registration is active; otherwise the
        /// garbage collector can free it while native code still calls it.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanRegisterNotification(
            IntPtr clientHandle,
            WLAN_NOTIFICATION_SOURCE dwNotifSource,
            bool bIgnoreDuplicate,
            WlanNotificationCallbackDelegate funcCallback,
            IntPtr pCallbackContext,
            IntPtr pReserved,
            out WLAN_NOTIFICATION_SOURCE pdwPrevNotifSource
        );
        #endregion

        #region Struct
        /// <summary>
        /// the list of interfaces 
        /// </summary>
        public struct WLAN_INTERFACE_INFO_LIST
        {
            /// <summary>
            /// This layout is read by hand from native memory because the native list is a header
            /// followed by an inline array, which default marshaling cannot map onto a managed
            /// array.
            /// </summary>
            public int dwNumberofItems;
            /// <summary>
            /// Copied straight from the native header and not used to offset the reads below.
            /// </summary>
            public int dwIndex;
            /// <summary>
            /// Filled from the entries that follow the 8-byte header.
            /// </summary>
            public WLAN_INTERFACE_INFO[] InterfaceInfo;

            /// <summary>
            /// pList must point to a buffer returned by WlanEnumInterfaces that has not yet been
            /// freed. The header is two 4-byte ints, so the entries start at offset 8.
            /// </summary>
            public WLAN_INTERFACE_INFO_LIST(IntPtr pList)
            {
                // The number of entries in the array of interface information that is pointed to 
                // by the InterfaceInfo member.
                dwNumberofItems = Marshal.ReadInt32(pList, 0);

                // The index (zero-based) of the first interface information that is pointed to
                //by the InterfaceInfo member in the array of interface information.
                dwIndex = Marshal.ReadInt32(pList, 4);

                // A count of zero gives an empty array and the loop below does nothing.
                InterfaceInfo = new WLAN_INTERFACE_INFO[dwNumberofItems];
                for (int i = 0; i < dwNumberofItems; i++)
                {
                    // Each native entry is 532 bytes: a 16-byte GUID, 256 UTF-16 chars (512 bytes)
                    // of description, and a 4-byte state. Entry i therefore starts at 8 + i * 532;
                    // for example entry 2 is at 8 + 1064 = 1072.
                    IntPtr pItemList = new IntPtr(pList.ToInt64() + (i * 532) + 8);
                    WLAN_INTERFACE_INFO wii = new WLAN_INTERFACE_INFO();
                    // Marshals one entry using the sequential Unicode layout declared on
                    // WLAN_INTERFACE_INFO, so that layout must stay in step with the 532-byte
                    // stride.
                    wii = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(
                     pItemList, typeof(WLAN_INTERFACE_INFO));
                    InterfaceInfo[i] = wii;
                }
            }
        }

        /// <summary>
        /// Built field by field from fixed byte offsets into the native list instead of through
        /// Marshal.PtrToStructure.
        /// </summary>
        public struct WLAN_AVAILABLE_NETWORK_LIST
        {
            public UInt32 dwNumberOfItems;
            public UInt32 dwIndex;
            public WLAN_AVAILABLE_NETWORK[] Networks;

            /// <summary>
            /// list must point to a buffer from WlanGetAvailableNetworkList that has not yet been
            /// freed. The constructor reassigns its own copy of the pointer while reading, and the
            /// caller's pointer is not changed.
            /// </summary>
            public WLAN_AVAILABLE_NETWORK_LIST(IntPtr list)
            {
                // The header, like the interface list, is a 4-byte count followed by a 4-byte
                // index; the network data starts at offset 8.
                dwNumberOfItems = (UInt32)Marshal.ReadInt32(list, 0);
                dwIndex = (UInt32)Marshal.ReadInt32(list, 4);
                Networks = new WLAN_AVAILABLE_NETWORK[dwNumberOfItems];

                try
                {
                    // Each field is read at a fixed offset measured from the current value of
                    // list.
                    for (int i = 0; i < dwNumberOfItems; i++)
                    {
                        // The profile name is read as a null-terminated UTF-16 string starting at
                        // offset 8; its slot is 256 chars, or 512 bytes.
                        this.Networks[i].strProfileName = Marshal.PtrToStringUni(new IntPtr(list.ToInt64() + 8));

                        // The SSID follows the 512-byte name slot: 8 + 512 = 520. It is 4 bytes of
                        // length plus 32 bytes of data, which puts the next field at 556.
                        this.Networks[i].dot11Ssid = new DOT11_SSID(new IntPtr(list.ToInt64() + 520));
                        this.Networks[i].dot11BssType =
                            (DOT11_BSS_TYPE)Marshal.ReadInt32(list, 556);
                        this.Networks[i].uNumberOfBssids =
                            (UInt32)Marshal.ReadInt32(list, 560);
                        // Native BOOL fields are read as a single byte and only the value 1 counts
                        // as true.
                        this.Networks[i].bNetworkConnectable =
                            (Marshal.ReadByte(list, 564) == 1) ? true : false;
                        this.Networks[i].wlanNotConnectableReason =
                            (UInt32)Marshal.ReadInt32(list, 568);
                        this.Networks[i].uNumberOfPhyTypes =
                            (UInt32)Marshal.ReadInt32(list, 572);
                        // 572 + 4 (count) + 32 (eight 4-byte PHY types) = 608. The PHY type array
                        // itself is skipped, so dot11PhyTypes stays null.
                        this.Networks[i].bMorePhyTypes =
                            (Marshal.ReadByte(list, 608) == 1) ? true : false;
                        this.Networks[i].wlanSignalQuality =
                            (UInt32)Marshal.ReadInt32(list, 612);
                        this.Networks[i].bSecurityEnabled =
                            (Marshal.ReadByte(list, 616) == 1) ? true : false;
                        this.Networks[i].dot11DefaultAuthAlgorithm =
                            (DOT11_AUTH_ALGORITHM)Marshal.ReadInt32(list, 620);
                        this.Networks[i].dot11DefaultCipherAlgorithm =
                            (DOT11_CIPHER_ALGORITHM)Marshal.ReadInt32(list, 624);
                        this.Networks[i].dwFlags =
                            (AVAILABLE_NETWORK_FLAGS)Marshal.ReadInt32(list, 628);
                        Networks[i].dwReserved =
                            (UInt32)Marshal.ReadInt32(list, 632);

                        // Moves the base pointer before the next entry's reads.
                        list = new IntPtr(list.ToInt64() + 632 - 4);
                    }
                }
                catch (Exception eX)
                {
                    // An exception here is written to the console and passed on, so the caller
                    // gets no list with entries left at their default values.
                    Console.WriteLine(eX.ToString());
                    throw;
                }

            }

        }

        /// <summary>
        /// SSID structure
        /// </summary>
        public struct DOT11_SSID
        {
            // Length, in octets, of the SSID
            public UInt32 uSSIDLength;

            // The unmanaged API uses UCHAR, which is 1 byte, and Charset Ansi
            public char[] ucSSID;

            /// <summary>
            /// p must point to at least 36 readable bytes: a 4-byte length followed by a 32-byte
            /// buffer.
            /// </summary>
            public DOT11_SSID(IntPtr p)
            {		
                // The length is read from the first 4 bytes. The Convert call throws if the value
                // read is negative.
                uSSIDLength = Convert.ToUInt32(Marshal.ReadInt32(p, 0));
                // All 32 bytes are always copied, whatever the length says. Only the first
                // uSSIDLength chars belong to the SSID.
                ucSSID = new char[32];
                for (int i = 0; i < 32; i++)
                {
                    // Each byte is widened to a char on its own, so values 0-255 map to the
                    // matching char codes with no charset decoding.
                    char c = (char)Marshal.ReadByte(p, 4 + i);
                    ucSSID[i] = c;
                }
            }

        }

        ///<summary>
        ///Contains the list of profile names. 
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_PROFILE_INFO_LIST
        {
            // Number of entries in the array of specific profile information pointed to by the ProfileInfo member.
            public int dwNumberOfItems;

            // The index (zero-based) of the first specific profile information that is pointed to by the ProfileInfo member in the array.
            public int dwIndex;

            // The array of specific profile information
            public WLAN_PROFILE_INFO[] ProfileInfo;

            /// <summary>
            /// Same layout as the interface list: an 8-byte header, then entries whose size is
            /// taken from the marshaled WLAN_PROFILE_INFO.
            /// </summary>
            public WLAN_PROFILE_INFO_LIST(IntPtr pList)
            {
                dwNumberOfItems = Marshal.ReadInt32(pList, 0);
                dwIndex = Marshal.ReadInt32(pList, 4);
                ProfileInfo = new WLAN_PROFILE_INFO[dwNumberOfItems];

                for (int i = 0; i < dwNumberOfItems; i++)
                {
                    // The stride is Marshal.SizeOf of WLAN_PROFILE_INFO: 256 UTF-16 chars (512
                    // bytes) plus a 4-byte flags field, 516 in all. Entry 1 is therefore at 8 +
                    // 516 = 524.
                    IntPtr pItemList = new IntPtr(pList.ToInt64() +
                        (i * Marshal.SizeOf(typeof(WLAN_PROFILE_INFO))
                            + 8));
                    WLAN_PROFILE_INFO wpi = new WLAN_PROFILE_INFO();
                    // The managed struct's layout attributes decide how each entry is read, so a
                    // change to WLAN_PROFILE_INFO changes both the stride and the fields.
                    wpi = (WLAN_PROFILE_INFO)Marshal.PtrToStructure(pItemList,
                           typeof(WLAN_PROFILE_INFO));
                    ProfileInfo[i] = wpi;
                }
            }
        }

        #endregion

        #region Enum

        /// <summary>
        /// AVAILABLE_NETWORK_FLAGS enumeration.
        /// </summary>
        public enum AVAILABLE_NETWORK_FLAGS
        {
            /// <summary>
            /// A value that is defined by the caller is used to indicate whether a particular available network is currently connected to the wireless LAN interface.
            /// </summary>
            WLAN_AVAILABLE_NETWORK_CONNECTED = 1,

            /// <summary>
            /// A value that is defined by the caller is used to indicate whether an available wireless profile exists.
            /// </summary>
            WLAN_AVAILABLE_NETWORK_HAS_PROFILE = 2,

            /// <summary>
            /// A value that is defined by the caller is used to indicate whether an available network has a profile with the same profile name as a wireless profile in the current temporary profile list.
            /// </summary>
            WLAN_AVAILABLE_NETWORK_CONSOLE_USER_PROFILE = 4,
        }

        /// <summary>
        /// DOT11_AUTH_ALGORITHM enumeration.
        /// </summary>
        public enum DOT11_AUTH_ALGORITHM
        {
            /// <summary>
            /// Values start at 1 and the ones that follow go up by one, so inserting a member
            /// shifts every value after it.
            /// </summary>
            DOT11_AUTH_ALGO_80211_OPEN = 1,
            DOT11_AUTH_ALGO_80211_SHARED_KEY,
            DOT11_AUTH_ALGO_WPA,
            DOT11_AUTH_ALGO_WPA_PSK,
            DOT11_AUTH_ALGO_WPA_NONE,
            DOT11_AUTH_ALGO_RSNA,
            DOT11_AUTH_ALGO_RSNA_PSK,
            /// <summary>
            /// Values of 0x80000000 and above do not fit in a positive int and are kept as their
            /// bit patterns by the unchecked cast.
            /// </summary>
            DOT11_AUTH_ALGO_IHV_START = unchecked((int)0x80000000),
            DOT11_AUTH_ALGO_IHV_END = unchecked((int)0xffffffff)
        }

        /// <summary>
        /// DOT11_BSS_TYPE enumeration.
        /// </summary>
        public enum DOT11_BSS_TYPE
        {
            /// <summary>
            /// Values start at 1: infrastructure is 1, independent is 2 and any is 3.
            /// </summary>
            dot11_BSS_type_infrastructure = 1,
            dot11_BSS_type_independent,
            dot11_BSS_type_any
        }

        /// <summary>
        /// DOT11_CIPHER_ALGORITHM enumeration.
        /// </summary>
        public enum DOT11_CIPHER_ALGORITHM
        {
            /// <summary>
            /// Explicit values: they are not consecutive, so new members need an explicit value
            /// too.
            /// </summary>
            DOT11_CIPHER_ALGO_NONE = 0x00,
            DOT11_CIPHER_ALGO_WEP40 = 0x01,
            DOT11_CIPHER_ALGO_TKIP = 0x02,
            DOT11_CIPHER_ALGO_CCMP = 0x04,
            DOT11_CIPHER_ALGO_WEP104 = 0x05,
            /// <summary>
            /// Two names share 0x100, so converting that value back to a name can give either one.
            /// </summary>
            DOT11_CIPHER_ALGO_WPA_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_RSN_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_WEP = 0x101,
            /// <summary>
            /// The same unchecked bit-pattern cast as the authentication enum.
            /// </summary>
            DOT11_CIPHER_ALGO_IHV_START = unchecked((int)0x80000000),
            DOT11_CIPHER_ALGO_IHV_END = unchecked((int)0xffffffff)
        }

        /// <summary>
        /// DOT11_PHY_TYPE enumeration.
        /// </summary>
        public enum DOT11_PHY_TYPE
        {
            /// <summary>
            /// Explicit values 0 to 8, matching the native numbering.
            /// </summary>
            dot11_phy_type_unknown = 0,
            dot11_phy_type_any = 1,
            dot11_phy_type_fhss = 2,
            dot11_phy_type_dsss = 3,
            dot11_phy_type_irbaseband = 4,
            dot11_phy_type_ofdm = 5,
            dot11_phy_type_hrdsss = 6,
            dot11_phy_type_erp = 7,
            dot11_phy_type_ht = 8,
            /// <summary>
            /// These two members get implicit values 9 and 10 following ht.
            /// </summary>
            dot11_phy_type_IHV_start,
            dot11_phy_type_IHV_end
        }

        /// <summary>
        /// DOT11_RADIO_STATE enumeration.
        /// </summary>
        public enum DOT11_RADIO_STATE
        {
            /// <summary>
            /// Implicit values: unknown is 0, on is 1 and off is 2, in declaration order.
            /// </summary>
            dot11_radio_state_unkown,
            dot11_radio_state_on,
            dot11_radio_state_off,
        }
        #endregion

        #region

        /// <summary>
        /// Information about an available wireless network, such as SSID, PHY type, number of BSSIDs in the network, connectable status, signal quality, and other data.
        /// </summary>
        public struct WLAN_AVAILABLE_NETWORK
        {
            /// <summary>
            /// Name of profile from which information is retrieved.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string strProfileName;

            /// <summary>
            /// SSID
            /// </summary>
            public DOT11_SSID dot11Ssid;

            /// <summary>
            /// Type of BSS network. See DOT11_BSS_TYPE for valid values.
            /// </summary>
            public DOT11_BSS_TYPE dot11BssType;

            /// <summary>
            /// Number of BSSIDs in the network.
            /// </summary>
            public uint uNumberOfBssids;

            /// <summary>
            /// Indicates whether it is ok for the wireless LAN service to connect to this network.
            /// </summary>
            public bool bNetworkConnectable;

            /// <summary>
            /// Indicates why the network is not connectable if the WlanConnectable member is FALSE. If the WlanConnectable member is TRUE, the WlanNotConnectableReason member is WLAN_REASON_CODE_SUCCESS. See WLAN_REASON_CODE Values for a list of return values.
            /// </summary>
            public uint wlanNotConnectableReason;

            /// <summary>
            /// Number of PHY types supported on available networks. If the value of the MorePhyTypes member is TRUE, the value of the uNumberOfPhys member is always 8.
            /// </summary>
            public uint uNumberOfPhyTypes;

            /// <summary>
            /// Array of possible PHY types of all BSSIDs in the network.
            /// </summary>
            public DOT11_PHY_TYPE[] dot11PhyTypes;

            /// <summary>
            /// Indicates whether there are more PHY types in the network other than those indicated by the PhyType member (TRUE) or not (FALSE). If the value of the bMorePhyTypes member is TRUE, the uNumberOfPhys member is always 8, and PhyType[7] must be ignored.
            /// </summary>
            public bool bMorePhyTypes;

            /// <summary>
            /// Signal quality of the network. This member contains a value between 0 to 100. A value of 0 implies an actual RSSI signal strength of -100 dbm. A signal quality value of 100 implies an actual RSSI signal strength of -50 dbm. You can calculate the RSSI signal strength value for wlanSignalQuality values between 1 and 99 using linear interpolation.
            /// </summary>
            public uint wlanSignalQuality;

            /// <summary>
            /// Indicates whether security is enabled on this network (TRUE) or not (FALSE).
            /// </summary>
            public bool bSecurityEnabled;

            /// <summary>
            /// Default authentication algorithm used to join this network for the first time. See DOT11_AUTH_ALGORITHM for valid values. On Windows XP with SP3 and Wireless LAN API for Windows XP with SP2, this member can be one of the following values.
            /// </summary>
            public DOT11_AUTH_ALGORITHM dot11DefaultAuthAlgorithm;

            /// <summary>
            /// Default cipher algorithm used to join this network for the first time. See DOT11_CIPHER_ALGORITHM for valid values. On Windows XP and Wireless LAN API for Windows XP with SP3, this member can be one of the following values.
            /// </summary>
            public DOT11_CIPHER_ALGORITHM dot11DefaultCipherAlgorithm;

            /// <summary>
            /// Flag containing additional information about this available wireless network connection.
            /// </summary>
            public AVAILABLE_NETWORK_FLAGS dwFlags;

            /// <summary>
            /// Reserved for future use.
            /// </summary>
            public uint dwReserved;
        }

        /// <summary>
        /// WLAN_CONNECTION_FLAGS enumeraion.
        /// </summary>
        public enum WLAN_CONNECTION_FLAGS
        {
            /// <summary>
            /// Bit flags, so they may be combined with OR.
            /// </summary>
            HiddenNetwork = 0x00000001,      //0x00000001   Connect to a hidden network
            AdhocJoinOnly = 0x00000002,      //0x00000002   <not used>
            IgnorePrivacyBit = 0x00000004,   //0x00000004   Ignore the privacy bit when connecting to the network (don’t drop packets if WEP doesn’t match).
            EapolPassthrough = 0x00000008    //0x00000008   <not used>
        }

        /// <summary>
        /// WLAN_CONNECTION_MODE enumeration.
        /// </summary>
        public enum WLAN_CONNECTION_MODE
        {
            /// <summary>
            /// Implicit values from 0 in declaration order; reordering the members changes what the
            /// native API receives.
            /// </summary>
            wlan_connection_mode_profile,
            wlan_connection_mode_temporary_profile,
            wlan_connection_mode_discovery_secure,
            wlan_connection_mode_discovery_unsecure,
            wlan_connection_mode_auto,
            wlan_connection_mode_invalid
        }

        /// <summary>
        /// Identifies one or more wireless networks.
        /// </summary>
        public struct WLAN_CONNECTION_PARAMETERS
        {
            //The mode to use for connection.
            public WLAN_CONNECTION_MODE wlanConnectionMode;

            /// <summary>
            /// A pointer to a string that contains the name of the profile used for the connection. 
            /// This parameter is ignored and should be set to NULL if the connection mode is wlan_connection_mode_discovery_secure or wlan_connection_mode_discovery_unsecure. 
            /// If the connection mode is wlan_connection_mode_profile and this parameter is NULL, the wireless LAN service will use the profile that has the same value for the strProfileName member in the WLAN_AVAILABLE_NETWORK structure specified by the dot11SsidPtr parameter and/or by the desiredBssidListPtr parameter, and the same value for the dot11BssType parameter.
            /// This parameter can be a null-terminated string containing the profile name. This method is preferred. This string must be a multibyte Unicode string (char in C/C++).
            /// This parameter can also be a XML profile specification that contains a profile name. In this case, this string must be a wide (UTF-16) Unicode string (wchar_t in C/C++).
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string profile;

            /// <summary>
            /// Pointer to a DOT11_SSID structure.
            /// </summary>
            public IntPtr dot11SsidPtr;

            /// <summary>
            /// Pointer to a WLAN_BSSID_LIST structure.
            /// </summary>
            public IntPtr desiredBssidListPtr;

            /// <summary>
            /// Type of basic service set (BSS) desired in connecting to a wireless LAN. See DOT11_BSS_TYPE for valid values.
            /// </summary>
            public DOT11_BSS_TYPE dot11BssType;

            /// <summary>
            /// Flags that control the connection operation. For more information, see WLAN_CONNECTION_FLAGS enumeration.
            /// </summary>
            public WLAN_CONNECTION_FLAGS flags;
        }


        /// <summary>
        /// For WlanEnumInterfaces function. 
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_INTERFACE_INFO
        {
            /// <summary>
            /// The GUID of the wireless LAN interface.
            /// </summary>
            public Guid InterfaceGuid;

            /// <summary>
            /// A null-terminated string that contains a description of the wireless LAN interface.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            // WCHAR strInterfaceDescription[WLAN_MAX_NAME_LENGTH];
            // This member contains a friendly name of the adapter that is set by the user. For example, "Local Area Connection 2."
            public string strInterfaceDescription;

            /// <summary>
            /// Native enum read as 4 bytes; it makes up the last 4 of the 532-byte entry size used
            /// in WLAN_INTERFACE_INFO_LIST.
            /// </summary>
            public WLAN_INTERFACE_STATE isState;

        }



        /// <summary>
        /// Indicates the state of a wireless LAN interface.
        /// </summary>
        public enum WLAN_INTERFACE_STATE
        {
            /// <summary>
            /// Implicit values from 0; the order must match the native state numbering.
            /// </summary>
            wlan_interface_state_not_ready,
            wlan_interface_state_connected,
            wlan_interface_state_ad_hoc_network_formed,
            wlan_interface_state_disconnecting,
            wlan_interface_state_disconnected,
            wlan_interface_state_associating,
            wlan_interface_state_discovering,
            wlan_interface_state_authenticating
        }

        /// <summary>
        /// Values passed straight to WlanQueryInterface and WlanSetInterface, so each must equal
        /// its native value.
        /// </summary>
        public enum WLAN_INTF_OPCODE
        {
            /// <summary>
            /// The implicit members that follow count up from 0: autoconf_enabled is 1 and
            /// hosted_network_capable is 15.
            /// </summary>
            wlan_intf_opcode_autoconf_start = 0x000000000,
            wlan_intf_opcode_autoconf_enabled,
            wlan_intf_opcode_background_scan_enabled,
            wlan_intf_opcode_media_streaming_mode,
            wlan_intf_opcode_radio_state,
            wlan_intf_opcode_bss_type,
            wlan_intf_opcode_interface_state,
            wlan_intf_opcode_current_connection,
            wlan_intf_opcode_channel_number,
            wlan_intf_opcode_supported_infrastructure_auth_cipher_pairs,
            wlan_intf_opcode_supported_adhoc_auth_cipher_pairs,
            wlan_intf_opcode_supported_country_or_region_string_list,
            wlan_intf_opcode_current_operation_mode,
            wlan_intf_opcode_supported_safe_mode, // Windows Vista or later.
            wlan_intf_opcode_certified_safe_mode, // Windows Vista or later.
            wlan_intf_opcode_hosted_network_capable, // Windows 7 or latter.
            wlan_intf_opcode_autoconf_end = 0x0fffffff,

            /// <summary>
            /// statistics follows as 0x10000101 and rssi as 0x10000102.
            /// </summary>
            wlan_intf_opcode_msm_start = 0x10000100,
            // MSM specific opcodes.
            wlan_intf_opcode_statistics,
            /// <summary>
            /// rssi is implicitly 0x10000102.
            /// </summary>
            wlan_intf_opcode_rssi,
            wlan_intf_opcode_msm_end = 0x1fffffff,

            // Security specific opcodes.
            wlan_intf_opcode_security_start = 0x20010000,
            /// <summary>
            /// Range ends, not opcodes; they mark the borders of each code space.
            /// </summary>
            wlan_intf_opcode_security_end = 0x2fffffff,

            /// <summary>
            /// The IHV range covers 0x30000000 through 0x3fffffff.
            /// </summary>
            wlan_intf_opcode_ihv_start = 0x30000000,
            wlan_intf_opcode_ihv_end = 0x3fffffff,
        }

        /// <summary>
        /// ACM notification codes.
        /// </summary>
        public enum WLAN_NOTIFICATION_ACM : uint
        {
            /// <summary>
            /// Start of Native WiFi-defined code space.
            /// </summary>
            wlan_notification_acm_start = 0,

            /// <summary>
            /// The automatic attempt to connect to any available network is enabled.
            /// </summary>
            wlan_notification_acm_autoconf_enabled,

            /// <summary>
            /// The automatic attempt to connect to any available network is disabled.
            /// </summary>
            wlan_notification_acm_autoconf_disabled,

            /// <summary>
            /// The background scan is enabled.
            /// </summary>
            wlan_notification_acm_background_scan_enabled,

            /// <summary>
            /// The background scan is disabled.
            /// </summary>
            wlan_notification_acm_background_scan_disabled,

            /// <summary>
            /// The BSS network type has changed.
            /// </summary>
            wlan_notification_acm_bss_type_change,

            /// <summary>
            /// Received a power setting change.
            /// </summary>
            wlan_notification_acm_power_setting_change,

            /// <summary>
            /// The scan is complete.
            /// </summary>
            wlan_notification_acm_scan_complete,

            /// <summary>
            /// The scan has failed.
            /// </summary>
            wlan_notification_acm_scan_fail,

            /// <summary>
            /// Connection is in progress.
            /// </summary>
            wlan_notification_acm_connection_start,

            /// <summary>
            /// Connection has succeeded.
            /// </summary>
            wlan_notification_acm_connection_complete,

            /// <summary>
            /// Connection to a domain could not be established and the WLAN Auto Configuration Service is unable to discover another matching domain.
            /// </summary>
            wlan_notification_acm_connection_attempt_fail,

            /// <summary>
            /// The filter list has changed.
            /// </summary>
            wlan_notification_acm_filter_list_change,

            /// <summary>
            /// An adapter has been added.
            /// </summary>
            wlan_notification_acm_interface_arrival,

            /// <summary>
            /// An adapter has been removed.
            /// </summary>
            wlan_notification_acm_interface_removal,

            /// <summary>
            /// The profile list has changed.
            /// </summary>
            wlan_notification_acm_profile_change,

            /// <summary>
            /// The name of an existing profile has changed.
            /// </summary>
            wlan_notification_acm_profile_name_change,

            /// <summary>
            /// No more profiles are defined in the profile list.
            /// </summary>
            wlan_notification_acm_profiles_exhausted,

            /// <summary>
            /// A network is not available or a profile to indicate the desired SSID does not exist.
            /// </summary>
            wlan_notification_acm_network_not_available,

            /// <summary>
            /// A wireless network that matches the profile is available.
            /// </summary>
            wlan_notification_acm_network_available,

            /// <summary>
            /// The wireless connection is disconnecting.
            /// </summary>
            wlan_notification_acm_disconnecting,

            /// <summary>
            /// The wireless connection is not interrupted by Native WiFi.
            /// </summary>
            wlan_notification_acm_disconnected,

            /// <summary>
            /// Status about an ad hoc network has changed.
            /// </summary>
            wlan_notification_acm_adhoc_network_state_change,

            /// <summary>
            /// Implicitly one past adhoc_network_state_change; it marks the end of the range and is
            /// not a notification.
            /// </summary>
            wlan_notification_acm_end,
        }

        /// <summary>
        /// Asynchronous notification data sent by the operating system to client.
        /// </summary>
        public struct WLAN_NOTIFICATION_DATA
        {
            /// <summary>
            /// Indicates the notification source. This member can contain one of predefined notification source values.
            /// </summary>
            public WLAN_NOTIFICATION_SOURCE notificationSource;

            /// <summary>
            /// Indicates the notification code that is specific to WlanNotificationSource constants. This member can contain one of the ACM notification and MSM notification constants.
            /// </summary>
            public uint notificationCode;

            /// <summary>
            /// GUID of the interface for which the notification is posted.
            /// </summary>
            public Guid interfaceGUID;

            /// <summary>
            /// The value of the dwDataSize parameter passed to the WlanRegisterNotification function.
            /// </summary>
            public uint dwDataSize;

            /// <summary>
            /// The value of the pContext parameter passed to the WlanRegisterNotification function.
            /// </summary>
            public IntPtr pData;


        }

        /// <summary>
        /// MSM notification codes, compared against WLAN_NOTIFICATION_DATA.notificationCode when
        /// notificationSource is MSM. Values are implicit from 0, so the order matters.
        /// </summary>
        public enum WLAN_NOTIFICATION_MSM : uint
        {
            /// <summary>
            /// Start of Native WiFi-defined code space.
            /// </summary>
            wlan_notification_msm_start = 0,

            /// <summary>
            /// The association has started.
            /// </summary>
            wlan_notification_msm_associating,

            /// <summary>
            /// The association has completed.
            /// </summary>
            wlan_notification_msm_associated,

            /// <summary>
            /// The authentication has started.
            /// </summary>
            wlan_notification_msm_authenticating,

            /// <summary>
            /// Indicates that either the association or authentication service has been initiated for adhoc networks. Use WlanGetNetworkBssList() to get the list of BSSIDs.
            /// </summary>
            wlan_notification_msm_connected,

            /// <summary>
            /// Indicates that a wireless network is connecting, has connected, or has disconnected for an ad hoc network that is formed by an 802.11 station.
            /// </summary>
            wlan_notification_msm_roaming_start,

            /// <summary>
            /// Roaming has finished.
            /// </summary>
            wlan_notification_msm_roaming_end,

            /// <summary>
            /// The radio state has changed.
            /// </summary>
            wlan_notification_msm_radio_state_change,

            /// <summary>
            /// The signal quality has changed. The range is 0-100.
            /// </summary>
            wlan_notification_msm_signal_quality_change,

            /// <summary>
            /// The disassociation has started.
            /// </summary>
            wlan_notification_msm_disassociating,

            /// <summary>
            /// Indicates that there is adhoc network connection.
            /// </summary>
            wlan_notification_msm_disconnected,

            /// <summary>
            /// Indicates that a peer joined a Windows Wireless Network.
            /// </summary>
            wlan_notification_msm_peer_join,

            /// <summary>
            /// Indicates that a peer leaved a Windows Wireless Network.
            /// </summary>
            wlan_notification_msm_peer_leave,

            /// <summary>
            /// The adapter capability has changed.
            /// </summary>
            wlan_notification_msm_adapter_removal,

            /// <summary>
            /// The adapter operation mode has changed.
            /// </summary>
            wlan_notification_msm_adapter_operation_mode_change,

            /// <summary>
            /// Implicitly one past adapter_operation_mode_change; it marks the end of the range.
            /// </summary>
            wlan_notification_msm_end,
        }

        /// <summary>
        /// Predefined WLAN_NOTIFICATION_SOURCE constants.
        /// </summary>
        [Flags]
        public enum WLAN_NOTIFICATION_SOURCE
        {
            /// <summary>
            /// Flags: sources may be combined with OR when registering. NONE (0) turns
            /// notifications off.
            /// </summary>
            WLAN_NOTIFICATION_SOURCE_NONE = 0x0,
            /// <summary>
            /// 0xffff covers every source bit below it, ACM 0x8 through IHV 0x40.
            /// </summary>
            WLAN_NOTIFICATION_SOURCE_ALL = 0xffff,
            WLAN_NOTIFICATION_SOURCE_ACM = 0x000000008,
            WLAN_NOTIFICATION_SOURCE_MSM = 0x000000010,
            WLAN_NOTIFICATION_SOURCE_SECURITY = 0x000000020,
            WLAN_NOTIFICATION_SOURCE_IHV = 0x000000040
        }

        /// <summary>
        /// Implicit values from 0: query_only is 0 and invalid is 3.
        /// </summary>
        public enum WLAN_OPCODE_VALUE_TYPE
        {

            /// <summary>
            /// The specified interface operation mode opcode is read-only.
            /// </summary>
            wlan_opcode_value_type_query_only,

            /// <summary>
            /// The specified interface operation mode opcode was set by group policy.
            /// </summary>
            wlan_opcode_value_type_set_by_group_policy,

            /// <summary>
            /// The specified interface operation mode opcode was set by the current user.
            /// </summary>
            wlan_opcode_value_type_set_by_user,

            /// <summary>
            /// The specified interface operation mode is invalid.
            /// </summary>
            wlan_opcode_value_type_invalid,
        }

        /// <summary>
        /// Specifies the physical layer radio state.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_PHY_RADIO_STATE
        {
            /// <summary>
            /// A value to indicate which PHY type. This value is zero-based and is less than dwNumberOfPhys in WLAN_RADIO_STATE.
            /// </summary>
            public int dwPhyIndex;

            /// <summary>
            /// Specifies the software radio state. A driver sets this member to 
            /// dot11_radio_state_on or dot11_radio_state_off
            /// to represent whether the radio is on or off.
            /// </summary>
            public DOT11_RADIO_STATE dot11SoftwareRadioState;

            /// <summary>
            /// Specifies the hardware radio state. Can be dot11_radio_state_on or dot11_radio_state_off.
            /// </summary>
            public DOT11_RADIO_STATE dot11HardwareRadioState;
        }


        /// <summary>
        /// Sequential Unicode layout: 512 bytes of name followed by 4 bytes of flags.
        /// WLAN_PROFILE_INFO_LIST relies on this size for its stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_PROFILE_INFO
        {
            /// <summary>
            /// ByValTStr with SizeConst 256 reads a fixed 256-char inline buffer and stops the
            /// string at the first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            // WCHAR strProfileName[WLAN_MAX_NAME_LENGTH];
            // The name of the profile. This value is the XML "name" element of the XML WLAN profile schema.
            public string profileName;

            /// <summary>
            /// Native DWORD flags, left uninterpreted here.
            /// </summary>
            public uint profileFlags;
        }

        /// <summary>
        /// The specific radio state for each PHY in a given interface. This structure is used for querying for the radio state and receiving notifications about radio state changes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_RADIO_STATE
        {
            /// <summary>
            /// The number of physcial layer (PHY) for which radio state information is provided.
            /// </summary>
            public uint dwNumberOfPhys;

            /// <summary>
            /// An array of WLAN_PHY_RADIO_STATE structures that indicates the state of each radio.
            /// </summary>
            public WLAN_PHY_RADIO_STATE PhyRadioState;
        }

        /// <summary>
        /// WlanGetAvailableNetworkFlags enumeration.
        /// </summary>
        public enum WlanGetAvailableNetworkFlags
        {
            /// <summary>
            /// Include information about all adhoc wireless LAN profiles.
            /// </summary>
            IncludeAllAdhocProfiles = 0x00000001,

            /// <summary>
            /// Include information about all manual hidden wireless LAN profiles.
            /// </summary>
            IncludeAllManualHiddenProfiles = 0x00000002
        }

        #endregion

        #region Callback

        /// <summary>
        /// Runs on a native thread owned by the wireless LAN service, so handlers must not assume
        /// they are on the UI thread.
        /// </summary>
        public delegate void WlanNotificationCallbackDelegate(
            ref WLAN_NOTIFICATION_DATA notificationData,
            IntPtr context
        );

        #endregion
    }
}

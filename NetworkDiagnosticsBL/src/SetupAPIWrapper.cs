using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// P/Invoke declarations and constants for the SetupAPI and Configuration Manager calls used to
    /// enumerate and change network devices.
    /// </summary>
    class SetupAPIWrapper
    {
        #region DLL imports

        /// <summary> Retrieves a link pointer to a device information set (DIS) that contains requested device information elements for a local machine. A DIS can contain install parameters, a list of enumerators specific to each instance of a device information element (DIE), a reference to a class installer, and an optional reference to a list of class co-installers. </summary>
        /// <param name="gClass"> A pointer to a GUID for a device setup class or a device interface class. </param>
        /// <param name="Enumerator">A pointer to a NULL-terminated string that supplies the name of a Plug & Play enumerator or a Plug & Play device instance ID.</param>
        /// <param name="hParent">A handle of the top-level window to use for any user interface that is related to installing devices from the device information set. This handle is optional and can be NULL.</param>
        /// <param name="nFlags">An integer value that specifies control options that filter the device information elements that are added to the device information set, if the Enumerator parameter is specified. Can be a combination of DIGCF_ALLCLASSES or DIGCF_PRESENT.</param>
        /// <returns>Returns a handle to a device information set that contains requested device information elements. Most other device installation functions operate on a device information list. 
        /// When done with the list, call SetupDiDestroyDeviceInfoList to destroy the list.</returns>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid gClass, string Enumerator, IntPtr hParent, uint nFlags);

        /// <summary> Deletes a device information set and frees all associated memory. </summary>
        /// <param name="lpInfoSet">Pointer to a variable that receives a handle to the device information set, SetupDiGetClassDevs function returns the list.</param>
        /// <returns>The function returns TRUE if it is successful. Otherwise, it returns FALSE and the logged error can be retrieved with a call to GetLastError. </returns>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr lpInfoSet);

        /// <summary> Returns a SP_DEVINFO_DATA structure that specifies a device information element in a device information set. </summary>
        /// <param name="lpInfoSet">Pointer to a variable that receives a handle to the device information set, SetupDiGetClassDevs function returns the list.</param>
        /// <param name="dwIndex"> A zero-based index of the device information element to retrieve.</param>
        /// <param name="devInfoData"> A pointer to an SP_DEVINFO_DATA structure that receives information about the device information element specified by dwIndex.</param>
        /// <returns>The function returns TRUE if it is successful. Otherwise, it returns FALSE and the logged error can be retrieved with a call to GetLastError. </returns>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr lpInfoSet, uint dwIndex, SP_DEVINFO_DATA devInfoData);

        /// <summary>Retrieves a specified Plug and Play device property.</summary>
        /// <param name="lpInfoSet"> Pointer to a variable that receives a handle to the device information set, SetupDiGetClassDevs function returns the list.</param>
        /// <param name="DeviceInfoData">A pointer to an SP_DEVINFO_DATA structure that defines the device instance.</param>
        /// <param name="Property">The Plug and Play device property to be retrieved. If this parameter-value is SPDRP_HARDWAREID, like "PCI/VEN_1186&amp;DEV_1300" or "PCI/VEN_8086&amp;DEV_2476"</param>
        /// <param name="PropertyRegDataType">
        /// Pointer to a variable that receives the registry data type.<br />
        /// This parameter can be a NULL, because the caller does not always need to know what the type of data returned will be. <br />
        ///  When null-value is specified, System does not return the registry data type to the calle.<br />
        /// </param>
        /// <param name="PropertyBuffer">A pointer to a buffer that receives the requested device property. If this parameter is NULL, PropertyBufferSize must be zero.</param>
        /// <param name="PropertyBufferSize">The size, in bytes, of the PropertyBuffer buffer.</param>
        /// <param name="RequiredSize">A pointer to a variable that receives the size, in bytes, of the required PropertyBuffer. This parameter-value is when caller does not know the required buffer size.</param>
        /// <returns>The function returns TRUE if it is successful. Otherwise, it returns FALSE and the logged error can be retrieved with a call to GetLastError. </returns>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr lpInfoSet, SP_DEVINFO_DATA DeviceInfoData, uint Property, uint PropertyRegDataType, System.Text.StringBuilder PropertyBuffer, uint PropertyBufferSize, IntPtr RequiredSize);

        /// <summary> Prepares the specified device to have its configuration changed, remove the device from the system, or change the device's driver. This function must be called before calling either SetupDiChangeState or SetupDiCallClassInstaller with DIF_REMOVE. </summary>
        /// <param name="DeviceInfoSet">Pointer to a variable that receives a handle to the device information set, SetupDiGetClassDevs function returns the list.</param>
        /// <param name="DeviceInfoData">An SP_PROPCHANGE_PARAMS structure that identifies the device and specifies the parameters of a change to a device's configuration.</param>
        /// <param name="ClassInstallParams">A pointer to an SP_CLASSINSTALL_HEADER structure, which is followed into memory by type-specific data. And there is a class install parameters structure corresponding to DIF_PROPERTYCHANGE, such as SP_PROPCHANGE_PARAMS, or NULL to set default parameters.</param>
        /// <param name="ClassInstallParamsSize">The size, in bytes, of the class-specific install parameters structure. If ClassInstallParams is specified as NULL, ClassInstallParamsSize must be zero.</param>
        [DllImport(@"setupapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiSetClassInstallParams(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, IntPtr ClassInstallParams, int ClassInstallParamsSize);

        /// <summary>
        /// No SetLastError here, so GetLastError after a failure may not describe this call.
        /// </summary>
        [DllImport(@"setupapi.dll", CharSet = CharSet.Auto)]
        public static extern bool SetupDiChangeState(IntPtr DeviceInfoSet, IntPtr DeviceInfoData);

        /// <summary>
        /// Returns a CR_ code; CR_SUCCESS means the status and problem outputs are valid.
        /// </summary>
        [DllImport(@"Cfgmgr32.dll", CharSet = CharSet.Auto)]
        public static extern int CM_Get_DevNode_Status(out IntPtr status, out IntPtr ProblemNumber, int devInst, uint flags);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetLastError();

        #endregion

        #region Const Variable
        /// <summary>
        /// DIGCF_ALLCLASSES makes the class GUID argument ignored; DIGCF_PRESENT limits the set to
        /// devices currently present.
        /// </summary>
        public const int DIGCF_ALLCLASSES = 0x00000004;
        public const int DIGCF_PRESENT = 0x00000002;
        /// <summary>
        /// SetupDiGetClassDevs returns this value as a handle on failure, so compare the IntPtr
        /// against it before using the set.
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;
        public const int SPDRP_DEVICEDESC = (0x00000000);   // Device Description
        public const int SPDRP_HARDWAREID = (0x00000001);   // Hardware ID
        public const int SPDRP_CLASSGUID = (0x00000008);   // Class GUID
        /// <summary>
        /// Buffer length used when reading device registry properties.
        /// </summary>
        public const int MAX_DEV_LEN = 1000;
        /// <summary>
        /// Install function code placed in SP_CLASSINSTALL_HEADER when a device's state is changed
        /// through SP_PROPCHANGE_PARAMS.
        /// </summary>
        public const int DIF_PROPERTYCHANGE = 0x00000012;
        public const int DICS_FLAG_GLOBAL = 0x00000001;
        public const int DICS_FLAG_CONFIGSPECIFIC = 0x00000002;
        /// <summary>
        /// Values for SP_PROPCHANGE_PARAMS.StateChange.
        /// </summary>
        public const int DICS_ENABLE = 0x00000001;
        public const int DICS_DISABLE = 0x00000002;
        public const int CR_SUCCESS = 0x00000000;
        /// <summary>
        /// A status bit from CM_Get_DevNode_Status; when set, the problem number tells why, for
        /// example CM_PROB_DISABLED.
        /// </summary>
        public const int DN_HAS_PROBLEM = 0x00000400;
        public const int CM_PROB_DISABLED = 0x00000016;
        public const string REGSTR_KEY_PCIENUM = "PCI";

        public const uint SPDIT_CLASSDRIVER = 0x00000001; // global class driver list type
        public const uint SPDIT_COMPATDRIVER = 0x00000002; // per-device compatible list type
        #endregion

        /// <summary> Tag data structure, Describes a device information element.<br />More detailed, please see MSDN, http://msdn.microsoft.com/en-us/library/ms790338.aspx </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SP_DEVINFO_DATA
        {
            /// <summary>
            /// Must be set to the marshalled size of this class before the native call, or SetupAPI
            /// rejects the structure.
            /// </summary>
            public int cbSize;
            public Guid classGuid;
            public int devInst;
            public IntPtr reserved;
        }

        /// <summary> Tag data structure, The SP_PROPCHANGE_PARAMS structure provides the parameters for a DIF_PROPERTYCHANGE function. <br />More detailed, please see MSDN, http://msdn.microsoft.com/en-us/library/ms791823.aspx </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SP_PROPCHANGE_PARAMS
        {
            /// <summary> SP_CLASSINSTALL_HEADER, The SP_CLASSINSTALL_HEADER structure contains version and ClassInstallFunction member information that is shared by all device installer programs. </summary>
            public SP_CLASSINSTALL_HEADER ClassInstallHeader = new SP_CLASSINSTALL_HEADER();
            //Specifies the change to be made to this device's state.
            //Must be one of the following:
            //DICS_DISABLE
            //DICS_ENABLE
            //DICS_PROPCHANGE
            //DICS_START
            //DICS_STOP
            public int StateChange;
            //Specifies whether the state change is global or specific to a hardware profile.
            //Must be one of the following:
            //DICS_FLAG_GLOBAL
            //DICS_FLAG_CONFIGSPECIFIC
            public int Scope;
            /// <summary>
            /// Hardware profile for a config-specific change; a global scope uses zero.
            /// </summary>
            public int HwProfile;
        }

        /// <summary> Tag data structure, The SP_CLASSINSTALL_HEADER structure contains version and ClassInstallFunction member information that is shared by all device installer programs. <br />More detailed, please see MSDN, http://msdn.microsoft.com/en-us/library/ms791795.aspx </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SP_CLASSINSTALL_HEADER
        {
            /// <summary>
            /// Must hold the size of this header alone, not the size of the whole params structure.
            /// </summary>
            public int cbSize;
            public int InstallFunction;
        }

        /// <summary>
        /// Device setup class GUID for network adapters, passed to SetupDiGetClassDevs.
        /// </summary>
        public static Guid GUID_NET = new Guid(0x4d36e972, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);

        /// <summary>
        /// Pack = 4 sets the field alignment; cbSize must match the native size of the structure
        /// for the enumeration to succeed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct SP_DRVINFO_DATA
        {
            public Int32 cbSize;
            public Int32 DriverType;
            public IntPtr Reserved;
            /// <summary>
            /// Fixed 256-character inline strings, so the layout and size depend on the character
            /// set used for marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string MfgName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ProviderName;
            public System.Runtime.InteropServices.ComTypes.FILETIME DriverDate;
            /// <summary>
            /// The driver version is packed as four 16-bit parts within this 64-bit value.
            /// </summary>
            public UInt64 DriverVersion;
        }

        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiBuildDriverInfoList(IntPtr DeviceInfoSet, SetupAPIWrapper.SP_DEVINFO_DATA DeviceInfoData, UInt32 DriverType);

        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDriverInfo(IntPtr DeviceInfoSet, SetupAPIWrapper.SP_DEVINFO_DATA DeviceInfoData, UInt32 DriverType, UInt32 MemberIndex, ref SP_DRVINFO_DATA DriverInfoData);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The machine's physical network devices, enabled or not, and the switching of a kind of them
    /// on and off. The devices are read from the driver keys of the network class, which also hold
    /// the disabled ones; their state is read and changed through SetupAPI.
    /// </summary>
    class DeviceManagement
    {
        /// <summary>The driver keys of the network class (SetupAPIWrapper.GUID_NET).</summary>
        private const string NET_CLASS_KEY = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}";

        /// <summary>Characteristics flag of a physical adapter (not a virtual or hidden one).</summary>
        private const int NCF_PHYSICAL = 0x4;

        /// <summary>NDIS interface types (*IfType) and physical media (*PhysicalMediaType).</summary>
        private const int IF_TYPE_ETHERNET = 6;
        private const int IF_TYPE_IEEE80211 = 71;
        private const int IF_TYPE_WWANPP = 243;
        private const int IF_TYPE_WWANPP2 = 244;
        private const int MEDIUM_WIRELESS_LAN = 1;
        private const int MEDIUM_WIRELESS_WAN = 8;
        private const int MEDIUM_NATIVE_802_11 = 9;
        private const int MEDIUM_BLUETOOTH = 10;

        /// <summary>
        /// One entry per physical network device: its description, the GUID of its network
        /// interface (NetworkInterface.Id on Windows) and its kind.
        /// </summary>
        public DeviceInfo[] GetDeviceInfo()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            using (RegistryKey classKey = Registry.LocalMachine.OpenSubKey(NET_CLASS_KEY))
            {
                if (classKey == null)
                {
                    return devices.ToArray();
                }
                // The driver keys are numbered 0000, 0001, ...; the class key's other subkey
                // (Properties) is not a device.
                foreach (string name in classKey.GetSubKeyNames().Where(n => n.All(char.IsDigit)))
                {
                    using (RegistryKey driverKey = classKey.OpenSubKey(name))
                    {
                        string description = driverKey.GetValue("DriverDesc") as string;
                        if (description == null || (ReadNumber(driverKey, "Characteristics") & NCF_PHYSICAL) == 0)
                        {
                            continue;
                        }
                        DeviceInfo device = new DeviceInfo();
                        device.strDes = description;
                        device.strGUID = driverKey.GetValue("NetCfgInstanceId") as string;
                        device.deviceType = GetDeviceType(ReadNumber(driverKey, "*IfType"), ReadNumber(driverKey, "*PhysicalMediaType"));
                        devices.Add(device);
                    }
                }
            }
            return devices.ToArray();
        }

        /// <summary>
        /// Bluetooth adapters report Ethernet as their interface type, so the medium is looked at
        /// first; older wireless drivers do the same with a wireless medium.
        /// </summary>
        private static DeviceType GetDeviceType(int ifType, int physicalMedium)
        {
            if (physicalMedium == MEDIUM_BLUETOOTH)
            {
                return DeviceType.Bluetooth;
            }
            if (ifType == IF_TYPE_IEEE80211 || physicalMedium == MEDIUM_WIRELESS_LAN || physicalMedium == MEDIUM_NATIVE_802_11)
            {
                return DeviceType.WLAN;
            }
            if (ifType == IF_TYPE_WWANPP || ifType == IF_TYPE_WWANPP2 || physicalMedium == MEDIUM_WIRELESS_WAN)
            {
                return DeviceType.WWAN;
            }
            return ifType == IF_TYPE_ETHERNET ? DeviceType.LAN : DeviceType.Unknown;
        }

        /// <summary>A number the driver key holds as a DWORD or as text; -1 when it has none.</summary>
        private static int ReadNumber(RegistryKey key, string name)
        {
            int number;
            object value = key.GetValue(name);
            return value is int ? (int)value : int.TryParse(value as string, out number) ? number : -1;
        }

        public bool Exists(DeviceType type)
        {
            return GetDeviceInfo().Any(d => d.deviceType == type);
        }

        /// <summary>True when a device of the kind is there and not disabled.</summary>
        public bool IsEnabled(DeviceType type)
        {
            return ForEachDevice(type, (hDev, devInfo) =>
            {
                IntPtr status, problem;
                return SetupAPIWrapper.CM_Get_DevNode_Status(out status, out problem, devInfo.devInst, 0) == SetupAPIWrapper.CR_SUCCESS
                    && !((status.ToInt64() & SetupAPIWrapper.DN_HAS_PROBLEM) != 0 && problem.ToInt64() == SetupAPIWrapper.CM_PROB_DISABLED);
            });
        }

        /// <summary>Enables or disables every device of the kind; true when one of them changed.</summary>
        public bool ChangeState(DeviceType type, bool enable)
        {
            return ForEachDevice(type, (hDev, devInfo) => ChangeState(hDev, devInfo, enable ? SetupAPIWrapper.DICS_ENABLE : SetupAPIWrapper.DICS_DISABLE));
        }

        private static bool ChangeState(IntPtr hDev, SetupAPIWrapper.SP_DEVINFO_DATA devInfo, int stateChange)
        {
            SetupAPIWrapper.SP_PROPCHANGE_PARAMS param = new SetupAPIWrapper.SP_PROPCHANGE_PARAMS();
            param.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_CLASSINSTALL_HEADER));
            param.ClassInstallHeader.InstallFunction = SetupAPIWrapper.DIF_PROPERTYCHANGE;
            param.StateChange = stateChange;
            param.Scope = SetupAPIWrapper.DICS_FLAG_GLOBAL;
            param.HwProfile = 0;

            int paramSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_PROPCHANGE_PARAMS));
            IntPtr pDevInfo = Marshal.AllocHGlobal(devInfo.cbSize);
            IntPtr pParam = Marshal.AllocHGlobal(paramSize);
            try
            {
                Marshal.StructureToPtr(devInfo, pDevInfo, false);
                Marshal.StructureToPtr(param, pParam, false);
                return SetupAPIWrapper.SetupDiSetClassInstallParams(hDev, pDevInfo, pParam, paramSize)
                    && SetupAPIWrapper.SetupDiChangeState(hDev, pDevInfo);
            }
            finally
            {
                Marshal.FreeHGlobal(pParam);
                Marshal.FreeHGlobal(pDevInfo);
            }
        }

        /// <summary>
        /// Runs action on each present network device whose description is that of a device of the
        /// kind; true when it returned true for one of them.
        /// </summary>
        private bool ForEachDevice(DeviceType type, Func<IntPtr, SetupAPIWrapper.SP_DEVINFO_DATA, bool> action)
        {
            List<string> descriptions = GetDeviceInfo().Where(d => d.deviceType == type).Select(d => d.strDes).ToList();
            if (descriptions.Count == 0)
            {
                return false;
            }
            IntPtr hDev = SetupAPIWrapper.SetupDiGetClassDevs(ref SetupAPIWrapper.GUID_NET, null, IntPtr.Zero, SetupAPIWrapper.DIGCF_PRESENT);
            if (hDev.ToInt64() == SetupAPIWrapper.INVALID_HANDLE_VALUE)
            {
                return false;
            }
            bool done = false;
            try
            {
                SetupAPIWrapper.SP_DEVINFO_DATA devInfo = new SetupAPIWrapper.SP_DEVINFO_DATA();
                devInfo.cbSize = Marshal.SizeOf(typeof(SetupAPIWrapper.SP_DEVINFO_DATA));
                StringBuilder description = new StringBuilder(SetupAPIWrapper.MAX_DEV_LEN);
                for (uint i = 0; SetupAPIWrapper.SetupDiEnumDeviceInfo(hDev, i, devInfo); i++)
                {
                    if (SetupAPIWrapper.SetupDiGetDeviceRegistryProperty(hDev, devInfo, SetupAPIWrapper.SPDRP_DEVICEDESC, 0, description, SetupAPIWrapper.MAX_DEV_LEN, IntPtr.Zero)
                        && descriptions.Contains(description.ToString()))
                    {
                        done |= action(hDev, devInfo);
                    }
                }
            }
            finally
            {
                SetupAPIWrapper.SetupDiDestroyDeviceInfoList(hDev);
            }
            return done;
        }
    }
}

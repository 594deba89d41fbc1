/*
 * Keeps a persistent machine identifier as a string value in the 64-bit registry view under
 * HKEY_LOCAL_MACHINE, calling advapi32 directly instead of Microsoft.Win32. GetOrSetGUID reads the
 * value through GetValue and parses it with TryParseGuid. If there is no usable GUID, it creates
 * one and stores it through SetValue. Both helpers open a native key handle, use it, and close it
 * in the same call, so no handle is kept between calls. The result is the GUID in 32-hex-digit
 * form, or empty when neither reading nor writing succeeds.
 */
using System;
using Microsoft.Win32;
using System.Text;
using System.Runtime.InteropServices;

namespace Analyzer
{
    public static class InternalGuid
    {
        static string DefaultInternalSURRegistryKey = @"SOFTWARE\Intel\SUR";
        static string DefaultGUIDRegistryKeyName = @"GUID";
        /// <summary>
        /// This is the predefined Win32 handle for HKEY_LOCAL_MACHINE, passed as the root to every
        /// native call below.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        extern static int RegOpenKeyEx(
            UIntPtr hKey,
            string subKey,
            int ulOptions,
            int samDesired,
            out UIntPtr hkResult);
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
        extern static int RegQueryValueEx(
            UIntPtr hKey,
            string lpValueName,
            int lpReserved,
            out uint lpType,
            StringBuilder lpData,
            ref uint lpcbData);
        
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegCreateKeyEx
        (
            UIntPtr hKey,
            string lpSubKey,
            int Reserved,
            string lpClass,
            RegOption dwOptions,
            RegSAM samDesired,
            ref SECURITY_ATTRIBUTES lpSecurityAttributes,
            out UIntPtr phkResult,
            out RegResult lpdwDisposition
        );

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        extern static uint RegSetValueEx
        (
            UIntPtr hKey,
            String lpValueName,
            int Reserved,
            RegistryValueKind dwType,
            IntPtr lpData,
            int cbData
        );

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        extern static uint RegCloseKey
        (
            UIntPtr hKey
        );

        public static string GetOrSetGUID()
        {
            Guid retCode = Guid.Empty;
            string retString = string.Empty;
            bool needSetGUID = true;

            try
            {
                // A null result (missing key or value, or a failed read) and an empty string both
                // lead to creating a new GUID.
                string guid = GetValue(DefaultInternalSURRegistryKey, DefaultGUIDRegistryKeyName);
                if (!string.IsNullOrEmpty(guid))
                {
                    // The parse result is ignored. A failed parse leaves retCode as Guid.Empty,
                    // which is what sends control to the creation branch.
                    TryParseGuid(guid, out retCode);
                    if (retCode != Guid.Empty)
                    {
                        retString = retCode.ToString("N");
                        needSetGUID = false;
                    }
                }

                if (needSetGUID)
                {
                    // Guid.NewGuid practically never returns Guid.Empty, but the loop retries up
                    // to five times before writing whatever it has.
                    int maxRetry = 5;
                    int i = 0;
                    while (retCode == Guid.Empty && i < maxRetry)
                    {
                        retCode = Guid.NewGuid();
                        i++;
                    }

                    // The value is stored in the hyphenated "D" form, while callers receive the
                    // "N" form without hyphens. When the write fails, retString stays empty, so a
                    // GUID that could not be persisted is never handed out.
                    uint returnCode = SetValue(DefaultInternalSURRegistryKey, DefaultGUIDRegistryKeyName, retCode.ToString());
                    if (returnCode == 0)
                    {
                        retString = retCode.ToString("N");
                    }
                }
            }
            catch(Exception ex)
            {
                globalData.addmsg("Warning: Exception in GetOrSetGUID with " + ex.Message);
            }

            return retString;            
        }

        /// <summary>
        /// Values mirror the Win32 REG_OPTION flags for RegCreateKeyEx.
        /// </summary>
        [Flags]
        public enum RegOption
        {
            NonVolatile = 0,
            Volatile = 1,
            CreateLink = 2,
            BackupRestore = 4,
            OpenLink = 8,
        }

        /// <summary>
        /// Values mirror Win32 registry access rights. WOW64_64Key makes 32-bit processes see the
        /// same 64-bit registry view as 64-bit ones.
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f,
        }

        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002,
        }

        /// <summary>
        /// The layout must match the Win32 SECURITY_ATTRIBUTES struct. The bool field is marshalled
        /// as a 4-byte BOOL.
        /// </summary>
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }
        
        /// <summary>
        /// The Guid constructor throws on null or badly formatted input. Every such exception is
        /// caught and reported as false with Guid.Empty.
        /// </summary>
        public static bool TryParseGuid(string s, out Guid guid)
        {
            try
            {
                guid = new Guid(s);
                return true;
            }
            catch
            {
                guid = Guid.Empty;
                return false;
            }
        }

        // Reads a registry value under HKEY_LOCAL_MACHINE.
        // keyPath is the relative path from prefix root (e.g. SYSTEM\\CurrentControlSet)
        // valueName is the name of key to read (e.g. "com.pid")
        // Returns the value or NULL if not found.
        public static string GetValue(string keyPath, string valueName)
        {
            StringBuilder retVal = null;
            uint success = 0;

            UIntPtr hKey = UIntPtr.Zero; // handy in c# as IntPtr

            try
            {
                // The key is opened for query only, in the 64-bit view.
                int rc = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, (int)RegSAM.QueryValue | (int)RegSAM.WOW64_64Key, out hKey);
                if (rc != 0)
                {
                    success = 1;
                }
                else
                {
                    // lpcbData counts bytes, but StringBuilder capacity counts characters. A byte
                    // size of 1024 therefore fits at most 512 UTF-16 characters including the
                    // terminator. Larger values make the call return nonzero, and GetValue returns
                    // null.
                    uint length = 1024;
                    retVal = new StringBuilder(1024);
                    uint regType = (uint)RegistryValueKind.String;
                    int successCode = 0;
                    successCode = RegQueryValueEx(hKey, valueName, 0, out regType, retVal, ref length);
                    // Any nonzero status, such as a missing value or a value that does not fit,
                    // marks failure.
                    if ( !(0 == successCode))
                        success = 1;
                }
                RegCloseKey(hKey);
            }
            catch (Exception ex)
            {
                globalData.addmsg("Warning: Exception in GetValue with " + ex.Message);
                RegCloseKey(hKey);
            }

            // failed
            if (success != 0)
            {
                retVal = null;
            }

            // success
            if (retVal != null)
                return retVal.ToString();
            return null;
        }

        /// <summary>
        /// Creates the key if it is absent or opens it if it exists, then writes Data as a REG_SZ
        /// value. Returns 0 on success and 1 on any failure. Exceptions are logged and also end in
        /// a return value.
        /// </summary>
        public static uint SetValue(string keyPath, string valueName, string Data)
        {
            uint success = 0;
            UIntPtr hKey = UIntPtr.Zero;

            try
            {
                // lpSecurityDescriptor is left zero, so the key gets default security. nLength
                // must be the struct's marshalled size for the API to accept it.
                SECURITY_ATTRIBUTES securityAttributes = new SECURITY_ATTRIBUTES();
                securityAttributes.nLength = Marshal.SizeOf(securityAttributes);
                securityAttributes.bInheritHandle = true;

                RegResult result = RegResult.OpenedExistingKey;

                int rc = RegCreateKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, "", RegOption.NonVolatile, RegSAM.Write | RegSAM.WOW64_64Key, ref securityAttributes, out hKey, out result);
                if (rc != 0)
                {
                    success = 1;
                }
                else
                {
                    // The byte count includes the terminating null character. A 36-character
                    // hyphenated GUID with 2-byte characters gives (36 + 1) * 2 = 74 bytes.
                    int cbData = (Data.Length + 1) * Marshal.SystemDefaultCharSize;
                    // The unmanaged copy is freed in the finally block, even if RegSetValueEx
                    // throws.
                    IntPtr lpData = Marshal.StringToHGlobalAuto(Data);
                    try
                    {
                        if ( !(0 == RegSetValueEx(hKey, valueName, 0, RegistryValueKind.String, lpData, cbData)) )
                            success = 1;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(lpData);
                    }
                }

                RegCloseKey(hKey);
            }
            catch (Exception ex)
            {
                globalData.addmsg("Warning: Exception in SetValue with " + ex.Message);
                RegCloseKey(hKey);
            }

            return success;
        }
    }
}

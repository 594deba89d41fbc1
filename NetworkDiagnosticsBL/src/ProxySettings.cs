/*
 * Reads and writes the current user's proxy settings in the registry: the enable flag, the server
 * address, and the auto-detect bit inside the binary connection settings. Every read goes through
 * Read, which yields null when the key or the value is absent, so each query then returns false
 * instead of throwing. SetEnabled writes the flag first and only then notifies WinINet, with
 * settings-changed followed by refresh.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The user's proxy settings, as the Internet Options dialog keeps them in the registry.
    /// </summary>
    static class ProxySettings
    {
        private const string INTERNET_SETTINGS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const string CONNECTIONS_KEY = INTERNET_SETTINGS_KEY + @"\Connections";

        /// <summary>The flags byte of DefaultConnectionSettings and its "automatically detect settings" bit.</summary>
        private const int CONNECTION_FLAGS_OFFSET = 8;
        private const byte PROXY_TYPE_AUTO_DETECT = 0x08;

        private const int INTERNET_OPTION_REFRESH = 37;
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        private static object Read(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                // OpenSubKey gives null for a missing key, and GetValue gives null for a missing
                // value, so either absence comes back as null.
                return key == null ? null : key.GetValue(valueName);
            }
        }

        public static bool IsEnabled()
        {
            object enable = Read(INTERNET_SETTINGS_KEY, "ProxyEnable");
            // The type test means only a DWORD counts; a value stored as the string "1" comes back
            // as a string and reads as off.
            return enable is int && (int)enable != 0;
        }

        public static bool IsAddressSet()
        {
            return !string.IsNullOrEmpty(Read(INTERNET_SETTINGS_KEY, "ProxyServer") as string);
        }

        public static bool IsAutoDetect()
        {
            byte[] settings = Read(CONNECTIONS_KEY, "DefaultConnectionSettings") as byte[];
            // The length check keeps the index in range: an 8-byte value has no index 8 and reads
            // as false, while a flags byte of 0x09 gives 0x09 & 0x08 = 0x08, so true.
            return settings != null && settings.Length > CONNECTION_FLAGS_OFFSET
                && (settings[CONNECTION_FLAGS_OFFSET] & PROXY_TYPE_AUTO_DETECT) != 0;
        }

        /// <summary>Turns the proxy on or off and tells the running programs to read the settings again.</summary>
        public static bool SetEnabled(bool enable)
        {
            // CreateSubKey opens the key writable, creating it if it is absent.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS_KEY))
            {
                key.SetValue("ProxyEnable", enable ? 1 : 0, RegistryValueKind.DWord);
            }
            // The && short-circuits, so refresh is not sent when settings-changed fails, and the
            // result is false then.
            return InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0)
                && InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}

/*
 * Reads and writes a few values under HKEY_LOCAL_MACHINE: a client ID whose key must already
 * exist, a metrics GUID created on first read, and a state value that decides AllowDecrypted. Each
 * method catches and logs its own exceptions and returns a default instead of throwing.
 */
using System;
using Microsoft.Win32;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Helpers
{
    public class RegistryHelper
    {
        // Used for the metrics.
        private const string KeyName = @"Software\Sony Corporation\Metrics";
        private const string RegPathMiteVel = @"Software\Sony Corporation\PELVOVAN Care";
        /// <summary>
        /// Registry key names are case-insensitive, so the lowercase start still names a key
        /// beneath the path in the constant above.
        /// </summary>
        private const string RegPathClientId = @"software\Sony Corporation\PELVOVAN Care\ClientId";

        //-----------------------------------------------------------------
        /// <summary>
        /// Creates a new Client ID in the registry if the ClientId key has none yet.
        /// </summary>
        public static void CreateClientId()
        {
            var log = LoggerEx.Instance;
            try
            {
                // Opened writable, which under HKLM needs administrative rights; a failure throws
                // and is logged by the catch below. The key is not created here, so without it no
                // ID is written.
                var key = Registry.LocalMachine.OpenSubKey(RegPathClientId, true);
                if (key != null)
                {
                    var id = key.GetValue("ID");
                    if (id == null) // read the registry id, if it doesn't exist, generate one
                    {
                        var guid = Guid.NewGuid().ToString();
                        key.SetValue("ID", guid);
                        log.Info("RegistryHelper.CreateClientId(): Client ID {0} is created.", guid);
                    }
                }
                else
                {
                    log.Debug(@"TerraService.Program.CreateClientId(): Key HKLM\software\Sony Corporation\PELVOVAN Care\ClientId doesn't exist!");
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("RegistryHelper.CreateClientId(): Can't create/read the ClientId", ex);
            }
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// Read the value of the Client ID from the registry.
        /// </summary>
        /// <returns>The client id.</returns>
        public static string ReadClientId()
        {
            var log = LoggerEx.Instance;
            var clientId = "";

            try
            {
                var key = Registry.LocalMachine.OpenSubKey(RegPathClientId, false);
                if (key != null)
                {
                    // If the ID value is absent, calling ToString on null throws, and the catch
                    // leaves the result as the empty string.
                    clientId = key.GetValue("ID").ToString();
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("RegistryHelper.CreateClientId(): Can't create/read the ClientId", ex);
            }

            return clientId;
        }

        // Metrics
        public static string ReadMetricsGuid()
        {
            var log = LoggerEx.Instance;
            var guid = string.Empty;
            try
            {
                //read registry or write if not exists
                var key = Registry.LocalMachine.OpenSubKey(KeyName, false);
                if (key != null)
                {
                    var value = key.GetValue("GUID");
                    if (value != null)
                        guid = value.ToString();
                }

                // Covers a missing key, a missing value and a blank value alike.
                if ( string.IsNullOrWhiteSpace(guid))
                {
                    guid = Guid.NewGuid().ToString();
                    // Registry.LocalMachine.Name is HKEY_LOCAL_MACHINE, giving the full path
                    // Registry.SetValue needs; it creates the key when missing. If the write
                    // throws, the new GUID is still returned but not stored, so a later call makes
                    // another.
                    Registry.SetValue(keyName: Registry.LocalMachine.Name + @"\" + KeyName, valueName: "GUID", value: guid);
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("RegistryHelper.ReadMetricsGUID(): Couldn't read the registry key HKLM/Software/Sony Corporation/Metrics", ex);
            }

            return guid;
        }

        public static bool AllowDecrypted()
        {
            var log = LoggerEx.Instance;

            try
            {
                var key = Registry.LocalMachine.OpenSubKey(RegPathMiteVel, false);

                if (key != null)
                {
                    // A missing value yields null and ends in false; a value of a non-string type
                    // makes the cast throw, which also ends in false.
                    var solutionState = (string) key.GetValue("SolutionState");
                    // Plain ordinal comparison, so the stored text must match exactly, including
                    // case and braces.
                    if (solutionState == "{91983F38-0023-43F0-B68F-E42A979A97FF}")
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                log.ErrorException("Failed to read solution state", ex);
                return false;
            }
        }
    }
}

/*
 * Keeps a loopback exemption for a fixed app container SID, by running the platform tool
 * checknetisolation.exe from the system folder and searching its text output for the SID. A value
 * in the product's HKLM key records that this code made the exemption. Removal happens only when
 * that marker is present, so an exemption added by anyone else is left alone. Each add or delete
 * is confirmed by listing the exemptions again, and the marker is written or removed only after
 * that check passes. All errors are swallowed, so callers get no result.
 */
namespace VCWebServer
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using MiteVelToolkit.KnownPath;

    /// <summary>
    /// This class is to handle the Loopback issue.
    /// </summary>
    public static class LoopbackUtilities
    {
        #region const string

        private const string CHECKNETISOLATION_EXE = "checknetisolation.exe";
        /// <summary>
        /// Each argument begins with a space and is concatenated with the SID. For example,
        /// ADD_LOOPBACK_ITEM + sid becomes " loopbackexempt -a -p=" followed by the SID.
        /// </summary>
        private const string SEARCH_LOOPBACK_LIST  = " loopbackexempt -s";
        private const string ADD_LOOPBACK_ITEM     = " loopbackexempt -a -p=";
        private const string DELETE_LOOPBACK_ITEM  = " loopbackexempt -d -p=";
        /// <summary>
        /// Searched in uppercased tool output. That match works only because this constant contains
        /// no lowercase letters.
        /// </summary>
        private const string VCM_SID               = @"S-1-15-2-3127136339-911258223-2837960287-4107829818-1554165582-2686891751-1196085513";

        /// <summary>
        /// Equals REGISTRY_SONY_KEY plus "\" plus PELVOVAN_CARE_NAME. SetRegistryValue creates it
        /// in two steps, then opens it by this combined path.
        /// </summary>
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        
        //Registry Key to be added
        private const string REGISTRY_SONY_KEY = @"SOFTWARE\Sony Corporation";
        private const string PELVOVAN_CARE_NAME    = "PELVOVAN Care";
        private const string LOOPBACK_KEY      = "AddLoopbackItem";
        private const string LOOPBACK_KEY_VALUE = "1";
        #endregion

        #region field
        /// <summary>
        /// Computed once, when the class is first used, and shared by every tool run and folder
        /// check.
        /// </summary>
        private static string _system32Path = new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.WinSystem32Path);
        #endregion

        #region add Loopback
        public static void AddLoopbackProcess()
        {
            try
            {
                #region check system folder existance
                if (false == Directory.Exists(_system32Path))
                {
                    return;
                }
                #endregion

                // Short-circuit order means the add runs only when the SID is not already listed.
                // The marker is written only when this call's add is confirmed, so a pre-existing
                // exemption is never marked.
                if (false == GetLoopbackList().ToUpperInvariant().Contains(VCM_SID) && 
                    AddLoopbackItem(VCM_SID))
                {
                    SetRegistryValue(LOOPBACK_KEY, LOOPBACK_KEY_VALUE);
                }
            }
            catch
            {
                // Do Nothing.
            }
        }
        #endregion

        #region delete Loopback
        public static void DeleteLoopbackProcess()
        {
            try
            {
                #region check system folder existance
                if (false == Directory.Exists(_system32Path))
                {
                    return;
                }
                #endregion

                // GetRegistryValue returns an empty string for a missing value, so Equals is safe.
                // The exemption is removed only when the marker reads "1", case-insensitively.
                if (GetRegistryValue(LOOPBACK_KEY).Equals(LOOPBACK_KEY_VALUE, StringComparison.OrdinalIgnoreCase) &&
                   DeleteLoopbackItem(VCM_SID))
                {
                    DeleteRegistryValue(LOOPBACK_KEY);
                }
            }
            catch
            {
                // Do Nothing.
            }
        }
        #endregion //Delete Loopback

        #region External File Start
        /// <summary>
        /// An empty string here means the tool failed to run, so AddLoopbackProcess treats the SID
        /// as absent and tries to add it.
        /// </summary>
        private static string GetLoopbackList()
        {            
            return StartNetIsolationExe(SEARCH_LOOPBACK_LIST);
        }

        /// <summary>
        /// The tool's output from the add itself is ignored. Success is judged only by whether the
        /// SID appears in a fresh listing.
        /// </summary>
        private static bool AddLoopbackItem(string sid)
        {
            StartNetIsolationExe(ADD_LOOPBACK_ITEM + sid);
            return StartNetIsolationExe(SEARCH_LOOPBACK_LIST).ToUpperInvariant().Contains(sid);
        }
        
        /// <summary>
        /// Success means the SID is gone from a fresh listing. If the listing itself fails and
        /// returns empty, that also counts as success.
        /// </summary>
        private static bool DeleteLoopbackItem(string sid)
        {
            StartNetIsolationExe(DELETE_LOOPBACK_ITEM + sid);
            return !StartNetIsolationExe(SEARCH_LOOPBACK_LIST).ToUpperInvariant().Contains(sid);
        }
        
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "suppressed")]
        private static string StartNetIsolationExe(string arguments)
        {
            // ReSharper disable once TooWideLocalVariableScope
            string output = string.Empty;

            try
            {
                Process proc = new Process();

                proc.StartInfo.FileName = Path.Combine(_system32Path, CHECKNETISOLATION_EXE);
                proc.StartInfo.Arguments = arguments;
                proc.StartInfo.WorkingDirectory = _system32Path;
                proc.StartInfo.CreateNoWindow        = true;
                proc.StartInfo.UseShellExecute       = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.Start();
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child while this process waits for it.
                output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
            }
            catch
            {
                // Do Nothing.
            }

            return output;
        }
        #endregion

        #region Registry
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "suppressed")]
        private static string GetRegistryValue(string item)
        {
            var value = string.Empty;

            if(false == string.IsNullOrEmpty(item))
            {
                try
                {
                    RegistryKey sonyKey = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, false);
                
                    if(null != sonyKey)
                    {
                        // A value that is absent or not a string gives null, which the return
                        // below turns into an empty string.
                        value = sonyKey.GetValue(item) as string;
                        sonyKey.Close();
                    }
                }
                catch
                {
                    // Do Nothing.
                }
            }

            return value ?? string.Empty;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "suppressed")]
        private static bool SetRegistryValue(string item, string value)
        {
            bool result = false;


            #region add sub tree
            try
            {
                RegistryKey headobject = Registry.LocalMachine.OpenSubKey(REGISTRY_SONY_KEY, true);
                if (null != headobject)
                {
                    // Opened read-only just to test whether the subkey exists; CreateSubKey is
                    // called only when it does not.
                    RegistryKey miteVelObject = headobject.OpenSubKey(PELVOVAN_CARE_NAME);
                    if (null != miteVelObject)
                    {
                        miteVelObject.Close();
                    }
                    else
                    {
                        headobject.CreateSubKey(PELVOVAN_CARE_NAME);
                    }

                    headobject.Close();
                }
            }
            catch
            {
                // Do Nothing.
            }
            #endregion

            // Null or empty names or values are never written, so the method returns false for
            // them.
            if (false == string.IsNullOrEmpty(item) &&
                false == string.IsNullOrEmpty(value))
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);
                    
                    if(null != key)
                    {
                        key.SetValue(item, value);
                        result = true;
                        key.Close();
                    }
                }
                catch
                {
                    // Do Nothing.
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "suppressed")]
        private static bool DeleteRegistryValue(string item)
        {
            bool result = false;

            if(false == string.IsNullOrEmpty(item))
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true);
                    if (null != key)
                    {
                        key.DeleteValue(item);
                        result = true;
                        key.Close();
                    }
                }
                catch
                {
                    // Do Nothing.
                }
            }

            return result;
        }
        #endregion //Registry
    }
}

/*
 * Holds two stand-alone helpers. One starts a program through a COM object found by its ProgID and
 * called late-bound. The other reads the computer model name through a WMI query; on any failure
 * each does nothing or returns an empty string.
 */
namespace VCWebServer
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Management;

    /// <summary>
    /// The class is to get all the common method
    /// </summary>
    public static class Utilities
    {
        #region COM related
        /// <summary>
        /// Quietly does nothing when the ProgID is not registered, since GetTypeFromProgID then
        /// returns null. The wait flag is passed as the string "wait", or as an empty string.
        /// </summary>
        public static void LaunchProcessAsCurrentUser(string fileName, string parameter, bool wait)
        {
            object vcservice = null;

            try
            {
                var type = Type.GetTypeFromProgID("VCService.VCServiceObject");

                if (type != null)
                {
                    vcservice = Activator.CreateInstance(type);

                    if (vcservice != null)
                    {
                        type.InvokeMember(
                            "LaunchWindowASUser",
                            BindingFlags.InvokeMethod,
                            default(Binder),
                            vcservice,
                            new object[] { fileName, parameter, wait ? "wait" : string.Empty });
                    }
                }
            }
            catch
            {
                // Do Nothing.
            }
            finally
            {
                // Releasing in finally frees the COM object even when the member call throws.
                if (vcservice != null)
                {
                    Marshal.FinalReleaseComObject(vcservice);
                }
            }
        }
        #endregion //COM related

        /// <summary>
        /// Returns the Model property of the last object the query yields, or an empty string. A
        /// null Model makes ToString throw, the catch swallows it, and any earlier value is kept.
        /// </summary>
        public static string AcquireModelName()
        {
            string modelName = string.Empty;

            try
            {
                // A default ManagementScope connects to the local machine's root\cimv2 namespace,
                // where Win32_ComputerSystem lives.
                ManagementScope oMs = new ManagementScope();
                ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");

                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                ManagementObjectCollection oReturnCollection = oSearcher.Get();

                if (null != oReturnCollection)
                {
                    foreach (ManagementObject oReturn in oReturnCollection)
                    {
                        modelName = oReturn.Properties["Model"].Value.ToString();
                    }
                }
            }
            catch
            {
                //Do Nothing
            }

            return modelName;
        }
    }
}

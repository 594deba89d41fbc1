/*
 * Keeps one process-wide proxy to the admin service's diagnostic contract, built lazily on the
 * first read of the static property and dropped by CloseService.
 */
using AdvancedToolsBL.Wcf;
using AdvancedToolsBL.HardwareDiagnostic.SeagateWcf;
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL
{
    public class VCAdminInstance
    {
        private static SeagateProxy _seageteToolInstance = null;
        private static object _seageteToolSyncRoot = new object();
        
        public static SeagateProxy SeageteToolInstance
        {
            get
            {
                // The null check sits inside the lock, so concurrent first reads build only one
                // proxy.
                lock (_seageteToolSyncRoot)
                {
                    if (null == _seageteToolInstance)
                    {
                        // If the service cannot be started, the field stays null, the property
                        // returns null, and the next read tries again.
                        bool bRunning = VCCommonFunc.Instance.OpenVCAdminServic();
                        if (bRunning)
                        {
                            _seageteToolInstance = new SeagateProxy();
                            // WaitForWcf replaces the proxy through ref, so the field keeps
                            // whatever proxy it ends with, opened or not; its return value is not
                            // used.
                            SeagateProxy.WaitForWcf(ref _seageteToolInstance);
                        }
                    }
                }

                return _seageteToolInstance;
            }            
        }
        
        public static void CloseService()
        {
            if (VCAdminInstance._seageteToolInstance != null)
            {
                try
                {
                }
                catch
                {

                }
                // Abort tears the channel down without waiting; clearing the field lets the next
                // property read build a new proxy.
                VCAdminInstance._seageteToolInstance.Abort();
                VCAdminInstance._seageteToolInstance = null;
            }
        }
    }
}

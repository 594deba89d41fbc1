/*
 * Opens the built-in Windows network diagnostics through the native NDF API. It creates a
 * connectivity incident, runs its diagnosis with no owner window, then closes the incident.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    public class WindowsNDMgr
    {
        private const int S_OK = 0;

        [DllImport("ndfapi.dll", SetLastError = true)]
        private extern static int NdfCreateConnectivityIncident(out IntPtr ndfHandle);
        [DllImport("ndfapi.dll", SetLastError = true)]
        private extern static int NdfExecuteDiagnosis(IntPtr ndfHandle, IntPtr hWnd);
        [DllImport("ndfapi.dll", SetLastError = true)]
        private extern static int NdfCloseIncident(IntPtr ndfHandle);

        public static bool LaunchWindowsNDUI()
        {
            bool status = false;
            IntPtr ndfHandle = IntPtr.Zero;

            int result = NdfCreateConnectivityIncident(out ndfHandle);
            // Success means only that the incident was created; the result of NdfExecuteDiagnosis
            // is ignored.
            if(result == S_OK && IntPtr.Zero != ndfHandle)
            {
                NdfExecuteDiagnosis(ndfHandle, IntPtr.Zero);
                status = true;
            }

            // The handle is closed whenever one was returned, even if the create call reported
            // failure.
            if (IntPtr.Zero != ndfHandle)
            {
                NdfCloseIncident(ndfHandle);
                ndfHandle = IntPtr.Zero;
            }

            return status;
        }
    }
}

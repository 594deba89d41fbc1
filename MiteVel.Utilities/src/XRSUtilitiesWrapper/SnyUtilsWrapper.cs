using System;
using System.Runtime.InteropServices;

namespace MiteVel.Utilities.XRSUtilitiesWrapper
{
    /// <summary>
    /// The maker's firmware utility library (XRSUtilities.dll, installed with the platform's
    /// drivers): whether the BIOS can be entered at the next start, and the flag that does it.
    /// Where the library is missing, the answers are false.
    /// </summary>
    public class SnyUtilsWrapper
    {
        private static readonly SnyUtilsWrapper _instance = new SnyUtilsWrapper();

        public static SnyUtilsWrapper Instance
        {
            get { return _instance; }
        }

        /// <summary>Asks the firmware to open the BIOS set-up at the next start.</summary>
        public bool SetBIOSSetupFlag()
        {
            try
            {
                return NativeSetBIOSSetupFlag();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsSupportRebootToBIOS()
        {
            try
            {
                return NativeIsSupportRebootToBIOS();
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("XRSUtilities.dll", EntryPoint = "SetBIOSSetupFlag")]
        private static extern bool NativeSetBIOSSetupFlag();

        [DllImport("XRSUtilities.dll", EntryPoint = "IsSupportRebootToBIOS")]
        private static extern bool NativeIsSupportRebootToBIOS();
    }
}

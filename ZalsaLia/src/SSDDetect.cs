/*
 * Calls the IsSSD function exported by SSD_Detect.dll through an instance method, and never lets
 * an exception from that call escape.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalsaLia
{
    class SSDDetect
    {
        [DllImport("SSD_Detect.dll", EntryPoint = "IsSSD")]
        static extern bool IsSSD(uint index, ref bool bIsSSD);
        public bool IS_SSD(uint index, ref bool bIsSSD)
        {
            bool bRet = false;
            try
            {
                bRet = IsSSD(index, ref bIsSSD);
            }
            catch (Exception)
            {
            }
            // If the native call threw, for example because the DLL could not be loaded, this
            // stays false.
            return bRet;
        }
    }
}

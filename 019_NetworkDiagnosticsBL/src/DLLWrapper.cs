/*
 * Wraps kernel32 dynamic loading so a caller can load a DLL, turn an exported function into a
 * managed delegate of a given type, and then release the module. GetFunctionAddress returns null
 * when the module handle is zero or the export is not found.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    class DLLWrapper
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string strPath);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr pDllModule, string strFuncName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr pDllModule);

        public static Delegate GetFunctionAddress(IntPtr pDllModule, string strFunctionName, Type t)
        {
            Delegate pAddressOfFunctionToCall = null;

            if (pDllModule == IntPtr.Zero)
            {
                return pAddressOfFunctionToCall;
            }

            IntPtr pAddressOfFunction = DLLWrapper.GetProcAddress(pDllModule, strFunctionName);

            if (pAddressOfFunction != IntPtr.Zero)
            {
                // t must be a delegate type whose signature matches the export.
                pAddressOfFunctionToCall = Marshal.GetDelegateForFunctionPointer(pAddressOfFunction, t);
            }

            return pAddressOfFunctionToCall;
        }


    }
}

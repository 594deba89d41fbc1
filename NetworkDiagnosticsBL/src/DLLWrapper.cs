using System;

using System.Runtime.InteropServices;   //For the DLLImport

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Wraps kernel32 loading so callers can bind native functions at run time and get null instead
    /// of an exception when a module or export is absent.
    /// </summary>
    class DLLWrapper
    {
        //Declaration of functions in .dll.
        [DllImport("kernel32.dll")] 
        public static extern IntPtr LoadLibrary(string strPath);

        [DllImport("kernel32.dll")] 
        public static extern IntPtr GetProcAddress(IntPtr pDllModule, string strFuncName);

        [DllImport("kernel32.dll")] 
        public static extern bool FreeLibrary(IntPtr pDllModule);

        //Load a function in .dll.
        public static Delegate GetFunctionAddress(IntPtr pDllModule, string strFunctionName, Type t)
        {
            // Stays null when the module handle is zero or the export is not found, so callers
            // must check for null before invoking.
            Delegate retDelegate = null;

            // If the module is not loaded, no need to check
            if (IntPtr.Zero == pDllModule)                      
                return (retDelegate);

            // Get the address of the function
            IntPtr pfnDLLFunction = GetProcAddress(pDllModule, strFunctionName);
          
            // Check if the function address exists
            if (IntPtr.Zero != pfnDLLFunction)                  
                retDelegate = Marshal.GetDelegateForFunctionPointer(pfnDLLFunction, t);

            return (retDelegate);
        }
    }
}

/*
 * Delegate for the InstallComplete event, receiving the successful and failed update lists, each
 * as a single BSTR string.
 */
using System.Runtime.InteropServices;

namespace VUAgentLib
{
    [TypeIdentifier("4C1F3D46-DE51-45F3-AEE2-1510527B23E7", "VUAgentLib._IMiteVelObjectEvents_InstallCompleteEventHandler")]
    public delegate void _IMiteVelObjectEvents_InstallCompleteEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrUpdtedSuccessfulList, [MarshalAs(UnmanagedType.BStr)] string bstrUpdatedFailedList);
}

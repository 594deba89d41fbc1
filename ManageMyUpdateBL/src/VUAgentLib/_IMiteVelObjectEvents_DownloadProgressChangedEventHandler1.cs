/*
 * Delegate for the DownloadProgressChanged event, receiving the update ID as a BSTR and the
 * downloaded size as an unsigned 64-bit value.
 */
using System.Runtime.InteropServices;

namespace VUAgentLib
{
    [TypeIdentifier("4C1F3D46-DE51-45F3-AEE2-1510527B23E7", "VUAgentLib._IMiteVelObjectEvents_DownloadProgressChangedEventHandler")]
    public delegate void _IMiteVelObjectEvents_DownloadProgressChangedEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID, ulong ullDownloadedSize);
}

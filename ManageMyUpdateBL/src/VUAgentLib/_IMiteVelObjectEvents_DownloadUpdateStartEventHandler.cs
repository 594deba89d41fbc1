/*
 * Delegate for the DownloadUpdateStart event, receiving the update ID as a BSTR; it is matched by
 * its type identifier.
 */
using System.Runtime.InteropServices;

namespace VUAgentLib
{
    [TypeIdentifier("4C1F3D46-DE51-45F3-AEE2-1510527B23E7", "VUAgentLib._IMiteVelObjectEvents_DownloadUpdateStartEventHandler")]
    public delegate void _IMiteVelObjectEvents_DownloadUpdateStartEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);
}

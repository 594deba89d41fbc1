/*
 * Delegate for the InstallUpdateStart event, receiving the update ID as a BSTR; it is matched by
 * its type identifier.
 */
using System.Runtime.InteropServices;

namespace VUAgentLib
{
    [TypeIdentifier("4C1F3D46-DE51-45F3-AEE2-1510527B23E7", "VUAgentLib._IMiteVelObjectEvents_InstallUpdateStartEventHandler")]
    public delegate void _IMiteVelObjectEvents_InstallUpdateStartEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrUpdateID);
}

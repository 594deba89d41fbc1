/*
 * Parameterless delegate for the ContinueInstallingAfterRebooting event, matched to the interop
 * type by its type identifier.
 */
using System.Runtime.InteropServices;

namespace VUAgentLib
{
    [TypeIdentifier("4C1F3D46-DE51-45F3-AEE2-1510527B23E7", "VUAgentLib._IMiteVelObjectEvents_ContinueInstallingAfterRebootingEventHandler")]
    public delegate void _IMiteVelObjectEvents_ContinueInstallingAfterRebootingEventHandler();
}

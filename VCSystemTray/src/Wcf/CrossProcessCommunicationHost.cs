using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.CrossProcessCommunication;

namespace VCSystemTray.Wcf
{
    /// <summary>
    /// Hosts the cross-process communication service of the tray, where a second start of the tray
    /// and the other programs (help, the shell) send their command lines.
    /// </summary>
    class CrossProcessCommunicationHost : ProcessWCFHost<CrossProcessCommunication,
                                               ICrossProcessCommunicationContract>
    {
    }
}

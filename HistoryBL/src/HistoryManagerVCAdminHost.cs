/*
 * Exposes HistoryVCAdminManager as the service behind IHistoryVCAdminServiceContract by
 * specializing the generic AbstractWcfHost; the constructor adds no setup of its own.
 */
using MiteVelToolkit.APIs;
using MiteVelToolkit.WcfHelper;
using HistoryAPI.CrossProcessCommunication;
using MiteVelToolkit;
using System.Windows;
using ZalsaLia;

namespace HistoryBL
{
    public class HistoryManagerVCAdminHost : AbstractWcfHost<HistoryVCAdminManager, IHistoryVCAdminServiceContract>
    {
        public HistoryManagerVCAdminHost()
        {
            //nothing
        }
    }
}

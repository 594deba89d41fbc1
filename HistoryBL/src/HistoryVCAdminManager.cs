/*
 * Serves GetRescueList for the named-pipe host, with one instance per client session, shared as a
 * MEF export, and exception details carried in faults. Each call runs ZalsaLia's GetRescueList on
 * a separate background STA thread, waits for that thread to end, then returns the string it
 * produced. If anything fails, it returns an empty string.
 */
using System.ServiceModel;
using System.ComponentModel.Composition;
using MiteVelToolkit.APIs;
using HistoryAPI.CrossProcessCommunication;
using MiteVelToolkit;
using System.Threading;
using ZalsaLia;

namespace HistoryBL
{
    /// <summary>
    /// HistoryVCAdminManager
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    [Export]
    public class HistoryVCAdminManager : IHistoryVCAdminServiceContract
    {
        /// <summary>
        /// GetRescueList
        /// </summary>
        public string GetRescueList()
        {
            string cleanResult = string.Empty;

            try
            {
                // The lambda writes the captured cleanResult; any exception inside it is
                // swallowed, so cleanResult stays empty.
                System.Threading.Thread newThread = new System.Threading.Thread((() => {
                    try
                    {
                        ZalsaLia.ZalsaLia opt = new ZalsaLia.ZalsaLia();
                        cleanResult = opt.GetRescueList();
                    }
                    catch { }

                }));

                newThread.IsBackground = true;
                newThread.SetApartmentState(System.Threading.ApartmentState.STA);
                newThread.Start();

                // Polling once a second means the reply can lag the worker's finish by up to a
                // second. The wait has no time limit, so a hung worker blocks this call.
                while (newThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch
            {
            }

            return cleanResult;
        }
    }
}

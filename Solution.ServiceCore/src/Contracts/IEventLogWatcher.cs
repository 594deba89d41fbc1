/*
 * Declares a watcher that attaches filters to named event logs, configures its log filters, and
 * supports start, stop and shutdown.
 */
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Contracts;


namespace Solution.ServiceCore.Contracts
{
    public interface IEventLogWatcher
    {
        void MonitorEvents(string logName, IEventLogFilter filter);
        void ConfigureLogFilters();
        void Start();
        void Stop();
        void Shutdown();
    }
}

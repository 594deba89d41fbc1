/*
 * Declares a symptoms watcher that can be started, stopped and shut down.
 */
using Solution.ServiceCore.ExtensionMethods;

namespace Solution.ServiceCore.Contracts
{
    public interface ISymptomsWatcher
    {
        void Stop();
        void Start();
        void Shutdown();
    }
}

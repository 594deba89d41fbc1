/*
 * Declares a knowledge watcher with start, stop and shutdown operations.
 */
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Inferfaces;
using Solution.ServiceCore.Actions;

namespace Solution.ServiceCore.Contracts
{
    public interface IKnowledgeWatcher
    {
        void Stop();
        void Start();
        void Shutdown();
    }
}

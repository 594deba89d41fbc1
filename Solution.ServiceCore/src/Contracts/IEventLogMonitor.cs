/*
 * Declares a disposable monitor that merges event log filters and can start and stop.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace Solution.ServiceCore.Contracts
{
    public interface IEventLogMonitor : IDisposable
    {
        void MergeFilters(IEventLogFilter filter);
        void Start();
        void Stop();
    }
}

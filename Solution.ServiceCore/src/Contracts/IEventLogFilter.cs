/*
 * Declares a disposable event log filter that evaluates EventLogEntry items or subscribes to
 * written records by event ID and source, with a count reset and a read-reached event.
 */
using System;

using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace Solution.ServiceCore.Contracts
{
    public interface IEventLogFilter : IDisposable
    {
        int EventId { get; set; }
        void ResetCount(string ssid);
        event EventHandler EventLogEventReadReached;
        void Evaluate(EventLogEntry entry); 
        void SubscribeToEvents(string eventId, string logSource);
        void EventLogEventRead(object obj, EventRecordWrittenEventArgs arg);
        void Start();
        void Stop();

    }
}

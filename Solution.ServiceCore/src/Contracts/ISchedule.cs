/*
 * Declares the schedule store: diagnostics pending by run time, generic actions keyed by time, a
 * running diagnostics queue and persisted diagnostic IDs, with operations to add, persist, clean,
 * update and run scheduled work.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Solution.ServiceCore.Actions;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Contracts
{
    public interface ISchedule
    {
        /// <summary>
        /// Each time maps to a list, so several diagnostics can share one run time, and SortedList
        /// keeps keys in ascending time order.
        /// </summary>
        SortedList<DateTime, List<DiagnosticAction>> PendingDiagnostics { get; }
        /// <summary>
        /// Holds one action per time, because SortedList keys must be unique.
        /// </summary>
        SortedList<DateTime, GenericScheduledAction> PendingGenericActions { get; }
        List<DiagnosticAction> RunningDiagnosticsQueue { get; }
        List<string> PersistedDiagnosticsList { get; }

        void AddDiagnosticsToSchedule(DiagnosticAction action, bool isInitialCreation = false);
        void AddPersistedDiagnosticSchedule(DiagnosticAction action, DateTime runOn);
        void RunWorkers();
        void Shutdown();
        void AddGenericTaskToSchedule(GenericScheduledAction action);
        void ClearDiagnostics();
        void BeginUpdateSchedule(List<DiagnosticAction> newDiagnostics);
        void PersistInfrequentDiagnosticSchedules();
        void CleanPersistedDiagnostics(IEnumerable<string> newDiagnostics);
        void ClearPersistedDiagnostics(IEnumerable<string> ids);
        void ExecuteOnDemandSchedules();
        void UpdatePersistedSchedules(List<Solution.Types.InferenceEngine.KnowledgeClasses.ScheduleKnowledge> persistedSchedule);
    }
}

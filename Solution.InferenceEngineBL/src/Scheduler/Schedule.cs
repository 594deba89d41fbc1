using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Solution.InferenceEngineBL.Models;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.CommandXME;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using Solution.Types.Time;

namespace Solution.InferenceEngineBL.Scheduler
{
    /// <summary>
    /// The engine's diagnostics, keyed by the time each is to run: the run the engine persisted for
    /// it, else the moment it was scheduled. A diagnostic that is due runs through the script
    /// plug-in (query "DiagnosticScriptExecution" of "Solution.PowerShellBL"); once its run
    /// completes, its result becomes a symptom file in the SymptomStore, which the symptoms watcher
    /// reads. The members that nothing in the suite calls are not supported.
    /// </summary>
    [Export(typeof(ISchedule))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Schedule : ISchedule
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;
        private List<ScheduleKnowledge> _persistedSchedule = new List<ScheduleKnowledge>();

        public Schedule()
        {
            PendingDiagnostics = new SortedList<DateTime, List<DiagnosticAction>>();
        }

        /// <summary>
        /// Also the lock of the schedule: whoever reads it from another thread locks it.
        /// </summary>
        public SortedList<DateTime, List<DiagnosticAction>> PendingDiagnostics { get; private set; }

        public void UpdatePersistedSchedules(List<ScheduleKnowledge> persistedSchedule)
        {
            lock (PendingDiagnostics)
            {
                _persistedSchedule = persistedSchedule ?? new List<ScheduleKnowledge>();
            }
        }

        /// <summary>
        /// The new diagnostics replace those still waiting.
        /// </summary>
        public void BeginUpdateSchedule(List<DiagnosticAction> newDiagnostics)
        {
            lock (PendingDiagnostics)
            {
                ClearDiagnostics();
                foreach (var action in newDiagnostics)
                {
                    AddDiagnosticsToSchedule(action);
                }
            }
        }

        /// <summary>
        /// At the run persisted for the diagnostic, else at once.
        /// </summary>
        public void AddDiagnosticsToSchedule(DiagnosticAction action, bool isInitialCreation = false)
        {
            lock (PendingDiagnostics)
            {
                var persisted = _persistedSchedule.FirstOrDefault(s => s.Id == action.Knowledge.Id);
                Add(action, persisted != null ? persisted.RunOn : TestableTime.UtcNow);
            }
        }

        public void AddPersistedDiagnosticSchedule(DiagnosticAction action, DateTime runOn)
        {
            lock (PendingDiagnostics)
            {
                Add(action, runOn);
            }
        }

        private void Add(DiagnosticAction action, DateTime runOn)
        {
            List<DiagnosticAction> actions;
            if (!PendingDiagnostics.TryGetValue(runOn, out actions))
            {
                actions = new List<DiagnosticAction>();
                PendingDiagnostics.Add(runOn, actions);
            }
            actions.Add(action);
        }

        public void ClearDiagnostics()
        {
            lock (PendingDiagnostics)
            {
                PendingDiagnostics.Clear();
            }
        }

        /// <summary>
        /// Takes the diagnostics that are due off the schedule and runs them.
        /// </summary>
        public void RunWorkers()
        {
            var due = new List<DiagnosticAction>();
            lock (PendingDiagnostics)
            {
                while (PendingDiagnostics.Count > 0 && PendingDiagnostics.Keys[0] <= TestableTime.UtcNow)
                {
                    due.AddRange(PendingDiagnostics.Values[0]);
                    PendingDiagnostics.RemoveAt(0);
                }
            }

            foreach (var action in due)
            {
                Run(action);
            }
        }

        private void Run(DiagnosticAction action)
        {
            _logger.Debug("   Running diagnostic {0}", action.Knowledge.Id);
            ActionSynchronizationObject<DiagnosticActionKnowledge> run = null;
            CrossModuleCommunication<CrossPluginCommandXME>.Ask(
                new CrossPluginCommandXME { EventTarget = "Solution.PowerShellBL", Command = "DiagnosticScriptExecution", Data = action },
                answers => run = answers.Select(a => a.PluginReply).OfType<ActionSynchronizationObject<DiagnosticActionKnowledge>>().FirstOrDefault());
            if (run == null)
            {
                _logger.Error("   No script plug-in ran diagnostic {0}", action.Knowledge.Id);
                return;
            }
            run.Completed += sync => WriteSymptoms(action, sync);
        }

        /// <summary>
        /// The run's first result says whether the diagnostic found its symptoms ("true"); a run
        /// that gave none found nothing. The file is named as the engine's other files are.
        /// </summary>
        private void WriteSymptoms(DiagnosticAction action, BaseSynchronizationObject sync)
        {
            var found = (sync.Results ?? new object[0]).Select(r => Convert.ToString(r)).FirstOrDefault(r => r != "") ?? "false";
            _logger.Debug("   Diagnostic {0} completed: {1}", action.Knowledge.Id, found);
            var payload = new PowerShellExecutionResultPayload { Knowledge = action.Knowledge, Exceptions = sync.Exceptions };
            var filename = string.Format("diagnostic_{0}_{1:MMddyyyy_HHmmssfff}.ttl", TurtleBuilder.LocalName(action.Knowledge.Id), DateTime.Now);
            SymptomFolderFileHelper.WriteFileToSymptomsFolder(Path.Combine(ConfigHelper.SymptomsFolder, filename),
                SymptomModel.CreateSymptomFromDiagnostic(payload, found));
        }

        public void Shutdown()
        {
            ClearDiagnostics();
        }

        #region Not supported: nothing in the suite calls these

        public SortedList<DateTime, GenericScheduledAction> PendingGenericActions
        {
            get { throw new NotSupportedException(); }
        }

        public List<DiagnosticAction> RunningDiagnosticsQueue
        {
            get { throw new NotSupportedException(); }
        }

        public List<string> PersistedDiagnosticsList
        {
            get { throw new NotSupportedException(); }
        }

        public void AddGenericTaskToSchedule(GenericScheduledAction action)
        {
            throw new NotSupportedException();
        }

        public void PersistInfrequentDiagnosticSchedules()
        {
            throw new NotSupportedException();
        }

        public void CleanPersistedDiagnostics(IEnumerable<string> newDiagnostics)
        {
            throw new NotSupportedException();
        }

        public void ClearPersistedDiagnostics(IEnumerable<string> ids)
        {
            throw new NotSupportedException();
        }

        public void ExecuteOnDemandSchedules()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

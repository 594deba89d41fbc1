using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Timers;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.Types.CommandXME;
using Solution.Types.Logger;
using Solution.Types.Time;

namespace Solution.InferenceEngineBL.Scheduler
{
    /// <summary>
    /// The diagnostics scheduler: on the symptoms watcher's "Solution.Scheduler.DiagnosticKnowledge"
    /// it schedules the engine's diagnostics at their persisted runs, and while it runs, its
    /// activity timer wakes when the first of them is due and runs those that are. The members that
    /// nothing in the suite calls are not supported.
    /// </summary>
    [Export(typeof(IActionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ActionManager : IActionManager
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;
        private readonly Timer _activityTimer = new Timer { AutoReset = false };
        private bool _initialized;

        [Import]
        private ISchedule _schedule;

        public ActionManager()
        {
            _activityTimer.Elapsed += ActivityTimerElapsed;
        }

        public bool IsRunning { get; private set; }

        public double ActivityTimerInterval
        {
            get { return _activityTimer.Interval; }
            set { _activityTimer.Interval = value; }
        }

        public ISchedule Schedule
        {
            get { return _schedule; }
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(HandleCrossPluginCommands);
        }

        /// <summary>
        /// Sets the timer to the first diagnostic to run (at once if it is due); with none, or when
        /// stopped, the timer stops. A timer waits at most Int32.MaxValue ms (about 24 days): a
        /// later run is looked at again then.
        /// </summary>
        public void ConfigureActivityTimer()
        {
            DateTime next;
            lock (Schedule.PendingDiagnostics)
            {
                if (!IsRunning || Schedule.PendingDiagnostics.Count == 0)
                {
                    _activityTimer.Stop();
                    return;
                }
                next = Schedule.PendingDiagnostics.Keys[0];
            }
            ActivityTimerInterval = Math.Max(1, Math.Min(int.MaxValue, (next - TestableTime.UtcNow).TotalMilliseconds));
            _activityTimer.Start();
        }

        public void Start()
        {
            IsRunning = true;
            ConfigureActivityTimer();
        }

        public void Stop()
        {
            IsRunning = false;
            _activityTimer.Stop();
        }

        public void Shutdown()
        {
            Stop();
            Schedule.Shutdown();
        }

        private void ActivityTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsRunning)
            {
                return;
            }
            Schedule.RunWorkers();
            ConfigureActivityTimer();
        }

        private void HandleCrossPluginCommands(CrossPluginCommandXME command)
        {
            var retrieved = command.Data as RetrievedScheduleCollection;
            if (command.Command != "Solution.Scheduler.DiagnosticKnowledge" || retrieved == null)
            {
                return;
            }
            _logger.Debug(">> ActionManager << Scheduling {0} diagnostics, {1} persisted runs", retrieved.Diagnostics.Count, retrieved.PersistedSchedule.Count);
            Schedule.UpdatePersistedSchedules(retrieved.PersistedSchedule);
            Schedule.BeginUpdateSchedule(retrieved.Diagnostics.Select(d => new DiagnosticAction(d)).ToList());
            ConfigureActivityTimer();
        }

        #region Not supported: nothing in the suite calls these

        public void Reinitialize()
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

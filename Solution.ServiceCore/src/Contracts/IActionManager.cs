/*
 * Declares control of an action runner: setup, a settable activity-timer interval, start, stop,
 * shutdown, reinitialization and on-demand schedule runs, with its schedule exposed.
 */
using Solution.ServiceCore.Actions;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Contracts
{
    public interface IActionManager
    {
        bool IsRunning { get; }
        double ActivityTimerInterval { get; set; }
        ISchedule Schedule { get; }

        void Initialize();

        void ConfigureActivityTimer();

        void Stop();

        void Start();

        void Shutdown();

        void Reinitialize();
        void ExecuteOnDemandSchedules();
    }
}

/*
 * Declares a builder that receives a schedule through Initialize, fills it, can reinitialize or
 * shut down, and exposes a ScheduleChanged event.
 */
using System;
using Solution.Types.Logger;
using Solution.ServiceCore.Actions;
using System.Xml.Serialization;

namespace Solution.ServiceCore.Contracts
{
    public interface IScheduleBuilder
    {
        ISchedule Schedule { get; }
        void PopulateSchedule();
        void Shutdown();
        void Reinitialize();
        event Action ScheduleChanged;
        void Initialize(ISchedule schedule);
    }
}

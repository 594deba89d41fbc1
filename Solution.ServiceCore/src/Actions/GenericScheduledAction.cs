/*
 * Contract for a named action whose next run time callers compute, then run through Execute, which
 * hands the action back to its callback.
 */
using System;

namespace Solution.ServiceCore.Actions
{
    public abstract class GenericScheduledAction
    {
        public abstract string Name { get; }

        public abstract DateTime CalculateNextEvent();

        public abstract void Execute(Action<GenericScheduledAction> callback);
    }
}

using System.Threading;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>Named events that processes of the suite signal each other with.</summary>
    public static class SimpleEventSync
    {
        /// <summary>The manual-reset event of that name: the one that exists, or a new, unsignalled one.</summary>
        public static EventWaitHandle GetEventHandle(string eventName)
        {
            EventWaitHandle handle;
            if (EventWaitHandle.TryOpenExisting(eventName, out handle))
            {
                return handle;
            }
            return new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
        }
    }
}

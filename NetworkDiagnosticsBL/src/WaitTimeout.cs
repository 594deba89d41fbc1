using System;
using System.Threading;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Runs a method on its own thread and waits for it at most a given time, so a check that
    /// hangs (a DNS lookup, a request) cannot hold its caller longer.
    /// </summary>
    class WaitTimeout<T>
    {
        public delegate T MethodHandler();

        /// <summary>
        /// True with the method's result when it returned in time. False when the time ran out or
        /// the method threw; the thread of a method still running is left to finish on its own.
        /// </summary>
        public bool Wait(MethodHandler method, TimeSpan timeout, out T result)
        {
            T value = default(T);
            bool returned = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    value = method();
                    returned = true;
                }
                catch (Exception)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();

            bool inTime = thread.Join(timeout) && returned;
            result = inTime ? value : default(T);
            return inTime;
        }
    }
}

/*
 * Logs metrics without blocking: LogItem starts a thread-pool task per entry and records it, and
 * the task looks up the metrics log service and writes the entry while holding a shared lock.
 * WaitTillMetricsComplete then blocks until every recorded task has finished.
 */
using System;
using System.Collections.Generic;
using MiteVelToolkit.APIs;

namespace Solution.ServiceCore.LogEntries
{
    public class TerraIMetricEntry : BaseMetricEntry
    {
        private static List<System.Threading.Tasks.Task> _pendingTasks = new List<System.Threading.Tasks.Task>();
        private static readonly object Locker = new Object();

        public override string ApplicationID
        {
            get { return "Terra"; }
            // The setter discards assignments, so the ID always reads back fixed.
            set {}
        }

        public static void LogItem(IMetricEntry metricEntry)
        {
            try
            {
                System.Threading.Tasks.Task task =
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            LogInBackground(metricEntry);
                        });

                TrackTask(task);
            }
            catch (Exception err)
            {
                Solution.Types.Logger.LoggerEx.Instance.ErrorException("Error queing metric logging:", err);
            }
        }

        /// <summary>
        /// For the log entries (TerraBaseMetricEntry), which convert to a TerraIMetricEntry.
        /// </summary>
        public static void LogItem(TerraIMetricEntry metricEntry)
        {
            // The cast binds the call to the IMetricEntry overload; without it this overload would
            // call itself.
            LogItem((IMetricEntry)metricEntry);
        }

        private static void LogInBackground(Object metricEntry)
        {
            // Every exception is logged here and swallowed, so these tasks do not fault and
            // WaitAll does not rethrow them.
            try
            {
                var log = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<IMetricsLog>();
                // The same lock guards the task list, and writes to the log happen one at a time.
                lock (Locker)
                {
                    log.LogItem((IMetricEntry)metricEntry);
                }
            }
            catch (Exception err) { Solution.Types.Logger.LoggerEx.Instance.ErrorException("Exception logging entry", err); }
        }

        private static void TrackTask(System.Threading.Tasks.Task task)
        {
            lock (Locker)
            {
                // Completed tasks are removed before adding, so the list does not grow without
                // bound.
                _pendingTasks.FindAll((t) => t.IsCompleted).ForEach((ct) => _pendingTasks.Remove(ct));
                _pendingTasks.Add(task);
            }
        }

        /// <summary>
        /// Waits for metrics to complete.
        /// </summary>
        public static void WaitTillMetricsComplete()
        {
            System.Threading.Tasks.Task.WaitAll(_pendingTasks.ToArray());
        }
    }
}

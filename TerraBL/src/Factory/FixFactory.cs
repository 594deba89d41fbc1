/*
 * Runs a fix action asynchronously through an execution service resolved from ApplicationService
 * and, once the run completes, appends a Turtle-format solution report for it to a timestamped
 * file in the symptoms folder. Execute stores the fix knowledge and problem on the returned
 * synchronization object, and the completion handler reads them back, unsubscribes itself and
 * calls SaveSolutionReport. MEF exports the class as one shared instance.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Logger;
using TerraAPI.Factory;
using Solution.ServiceCore.Helpers;

namespace TerraBL.Factory
{
    [Export(typeof(IFixFactory))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class FixFactory : IFixFactory
    {
        #region IFixFactory Members

        /// <summary>
        /// Executes the specified fix action.
        /// </summary>
        /// <param name="fixAction">The fix action.</param>
        /// <returns></returns>
        public ActionSynchronizationObject<FixActionKnowledge> Execute(FixActionKnowledge fixAction, ProblemKnowledge problem)
        {
            // The service is resolved on every call; when none is registered, Execute returns null
            // and nothing runs or is reported.
            IKnowledgeActionExecution<FixActionKnowledge> execution = ApplicationService.GetInstanceOf<IKnowledgeActionExecution<FixActionKnowledge>>();
            if (execution != null)
            {
                FixAction action = new FixAction(fixAction);
                var sync = execution.ExecuteAsync(action, null);
                // Knowledge and Tag carry the inputs to WriteFixActionReport, which casts Tag back
                // to ProblemKnowledge, so Tag must stay a ProblemKnowledge.
                sync.Knowledge = fixAction;
                sync.Tag = problem;
                sync.Completed += WriteFixActionReport;

                return sync;
            }

            return null;
        }

        /// <summary>
        /// Saves the solution report.
        /// </summary>
        /// <param name="knowledge">The knowledge.</param>
        /// <param name="problem">The problem.</param>
        /// <param name="sync">The sync.</param>
        public void SaveSolutionReport(FixActionKnowledge knowledge, ProblemKnowledge problem, BaseSynchronizationObject sync)
        {
            // The name has a timestamp to the second: month, day and year, then hours, minutes and
            // seconds. Reports saved within the same second share one file, and AppendAllText adds
            // to it rather than overwriting.
            string name = string.Format("solutionReport_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
            string file = Path.Combine(ConfigHelper.SymptomsFolder, name);

            TurtleBuilder turtle = new TurtleBuilder();
            turtle.BeginEntry(TurtleEntry.SolutionReport);
            turtle.AddComponent(TurtleComponent.Solution, knowledge.Id);
            turtle.AddComponent(TurtleComponent.Problem, problem.Id);

            if (sync.Exceptions != null)
            {
                turtle.AddExceptions(sync.Exceptions);
            }
            turtle.AddTimeStamp();
            // Results are numbered from zero in enumeration order.
            int index = 0;
            if (sync.Results != null)
            {
                foreach (var result in sync.Results)
                {
                    turtle.AddResult(index++, result);
                }
            }

            turtle.EndEntry();

            try
            {
                // Any write failure is swallowed, so the report is lost without a log entry.
                File.AppendAllText(file, turtle.ToString());
            }
            catch { } // just ignore
        }

        private void WriteFixActionReport(BaseSynchronizationObject sync)
        {
            ActionSynchronizationObject<FixActionKnowledge> fixAction = sync as ActionSynchronizationObject<FixActionKnowledge>;
            if (fixAction != null)
            {
                // Unsubscribing first means a later Completed raise on the same object writes no
                // second report. Objects of any other type stay subscribed and are ignored.
                sync.Completed -= WriteFixActionReport;
                this.SaveSolutionReport(fixAction.Knowledge, (ProblemKnowledge)fixAction.Tag, sync);
            }
        }

        #endregion
    }
}

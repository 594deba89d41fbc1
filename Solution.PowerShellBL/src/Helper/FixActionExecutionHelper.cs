/*
 * Starts a fix action's script from a ScriptExecutionPayload and, once it completes, reports the
 * outcome both on disk and to another process. Execute gets a FixScriptExecution from the
 * application service, starts the action, and stores the payload's fix action and problem on the
 * returned synchronization object. FixActionExecutionCompleted recovers those two values from the
 * object, writes a Turtle report into the symptoms folder, and rebuilds the payload. It then
 * binary-serializes the payload and publishes it as a cross-process command aimed at the client
 * process. The class holds no state, and the handler unsubscribes itself.
 */
using System;
using System.IO;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.Logger;
using Solution.PowerShellBL.Scripts;
using MiteVelToolkit.PubSub.ProcessBridge;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.CommandXME;
using System.Runtime.Serialization.Formatters.Binary;
using Solution.ServiceCore.Actions;

namespace Solution.PowerShellBL.Helper
{
    public class FixActionExecutionHelper
    {
        public static void Execute(ScriptExecutionPayload payload)
        {
            var logger = LoggerEx.Instance;
            logger.Trace(">> FixActionExecutionHelper.Execute()");
            if (payload != null)
            {
                logger.Trace("   Executing payload");
                // Initialize is called before ExecuteAsync; through BaseScriptExecution it
                // forwards to the imported script manager's Initialize.
                var executionHelper = AppCore.ApplicationService.GetInstanceOf<FixScriptExecution>();

                executionHelper.Initialize();
                var action = new FixAction(payload.FixAction);

                var syncObject = executionHelper.ExecuteAsync(action, action.Parameters);
                // Knowledge and Tag carry the payload's two parts to the completion handler, which
                // casts Tag back to ProblemKnowledge; any other Tag type there throws an invalid
                // cast.
                syncObject.Knowledge = payload.FixAction;
                syncObject.Tag = payload.Problem;
                logger.Trace("   Subscribing to execution completed event");
                // The handler is static, so it holds no per-call state and reads everything it
                // needs from the object it receives.
                syncObject.Completed += FixActionExecutionCompleted;
            }
            else
            {
                logger.Debug("   Payload was empty - nothing to do.");
            }
            logger.Trace("<< FixActionExecutionHelper.Execute()");
        }

        private static void FixActionExecutionCompleted(
                                            BaseSynchronizationObject baseSynchronizationObject)
        {
            var logger = LoggerEx.Instance;
            logger.Debug(">> FixActionExecutionHelper.FixActionExectutionCompleted()");
            // Detaching first means a second Completed raise on the same object does not produce a
            // second report or message.
            baseSynchronizationObject.Completed -= FixActionExecutionCompleted;

            // A safe cast: an object of any other type falls through to the error branch at the
            // end and nothing is written or sent.
            var sync = baseSynchronizationObject as ActionSynchronizationObject<FixActionKnowledge>;

            if (sync != null)
            {

                logger.Trace("   Writing fix action report");
                // The report is written outside the try block, so an exception thrown while
                // writing it leaves the handler without any payload being sent.
                WriteFixActionReport(sync, logger);
                try
                {
                    logger.Debug("   Starting payload creation");
                    // This rebuilds the original payload from the values Execute stored, so the
                    // receiving side gets the same fix action and problem it started with.
                    var payload = new ScriptExecutionPayload()
                        {
                            FixAction = sync.Knowledge,
                            Problem = (ProblemKnowledge)sync.Tag
                        };
                    // The payload is serialized to a byte array because the cross-process command
                    // carries its data as bytes.
                    var formatter = new BinaryFormatter();
                    var stream = new MemoryStream();
                    formatter.Serialize(stream, payload);

                    var command = new CrossProcessCommandXME
                    {
                        Command = "FixActionScriptExecutionCompleted",
                        TargetProcess = VCHostProcess.Client,
                        Data = stream.ToArray()
                    };

                    logger.Debug("   Sending Completed signal for PowerShell execution");
                    CrossModuleCommunication<CrossProcessCommandXME>.Publish(command);
                }
                catch (Exception ex)
                {
                    // Serialization and publishing failures are both caught here, so the
                    // completion handler itself does not throw for them.
                    logger.ErrorException("   Failed to create payload for transmission", ex);
                    logger.Error("   {0}", ex.Message);
                }

            }
            else
            {
                logger.Error("   Synchronization object is not of the expected ActionSynchronizationObject type.");
            }

            logger.Debug("<< FixActionExecutionHelper.FixActionExectutionCompleted()");
        }

        private static void WriteFixActionReport(ActionSynchronizationObject<FixActionKnowledge> sync, LoggerEx logger)
        {
            logger.Trace(">> FixActionExecutionHelper.WriteFixActionReport()");
            var fixAction = sync.Knowledge;
            var problem = (ProblemKnowledge)sync.Tag;
            // write out symptom report
            var symptomReportFilename = string.Format("solutionReport_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
            var reportFullpath = Path.Combine(ConfigHelper.SymptomsFolder, symptomReportFilename);

            var builder = new TurtleBuilder();
            builder.BeginEntry(TurtleEntry.SolutionReport);
            builder.AddComponent(TurtleComponent.DataPoints, fixAction.Id);
            builder.AddComponent(TurtleComponent.Action, problem.Id);
            // Exceptions is null when none were recorded, so the block is skipped then.
            if (sync.Exceptions != null)
            {
                builder.AddExceptions(sync.Exceptions);
            }

            builder.AddTimeStamp();

            // Results are numbered by position from zero, so three results are added as 0, 1 and
            // 2.
            int index = 0;
            if(sync.Results != null)
            foreach (var item in sync.Results)
            {
                builder.AddResult(index++, item);
            }
            // EndEntry closes the entry before ToString produces the text that is written to the
            // file.
            builder.EndEntry();
            
            logger.Trace("   Saving out fix action report {0}", reportFullpath);
            SymptomFolderFileHelper.WriteFileToSymptomsFolder(reportFullpath, builder.ToString());
            logger.Trace("<< FixActionExecutionHelper.WriteFixActionReport()");
                    
        }
    }
}

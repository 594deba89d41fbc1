using System;
using System.IO;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    public partial class ScriptManager
    {
        /// <summary>
        /// Starts the action's script (ActionUri, in the scripts folder) with the parameters given,
        /// on the shared runspace pool, and returns at once; the synchronization object completes
        /// when the script ends. A script that cannot be run (missing, or not readable) does not
        /// run: the object then completes a moment later, marked DidNotRun, with the reason as its
        /// exception, so that callers that subscribe after this returns still see it complete.
        /// </summary>
        private ActionSynchronizationObject<T> Execute<T>(BaseScriptSynchronizationObject<T> synchronizationObject, KnowledgeAction<T> action, string[] parameters)
            where T : ActionKnowledge
        {
            synchronizationObject.Knowledge = action.Knowledge;
            synchronizationObject.TaskTitle = action.Knowledge.Title;
            var actionUri = action.Knowledge.ActionUri;

            var command = CanHandleActionUri(actionUri)
                ? _scriptCommandHelper.CreateCommand(Path.Combine(_scriptFolder, actionUri), parameters)
                : null;
            if (command == null)
            {
                _logger.Error("   Script {0} cannot be run", actionUri);
                synchronizationObject.DidNotRun = true;
                synchronizationObject.AddCustomException(string.Format("Script {0} cannot be run", actionUri));
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(150);
                    synchronizationObject.RaiseCompleted();
                });
                return synchronizationObject;
            }

            lock (LockObject)
            {
                var powerShell = PowerShell.Create();
                powerShell.RunspacePool = _runspacePool;
                powerShell.Commands.AddCommand(command);
                _logger.Trace("   Launching script {0}", actionUri);
                synchronizationObject.BeginLaunch(powerShell);
            }
            return synchronizationObject;
        }
    }
}

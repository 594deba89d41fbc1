/*
 * Runs diagnostic knowledge actions as scripts by passing each action and its parameters to the
 * script manager from the base class, exposed to MEF composition as the diagnostic action
 * executor.
 */
using System.ComponentModel.Composition;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.PowerShellBL.Scripts
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, and the export contract is the
    /// generic diagnostic execution interface, so importers get this class through that interface.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof (IKnowledgeActionExecution<DiagnosticActionKnowledge>))]
    public class DiagnosticScriptExecution : BaseScriptExecution, IKnowledgeActionExecution<DiagnosticActionKnowledge>
    {
        #region Ctor

        private readonly LoggerEx _logger = LoggerEx.Instance;

        #endregion

        #region IKnowledgeActionExecution<DiagnosticActionKnowledge> Members

        /// <summary>
        ///   Run diagnostic action
        /// </summary>
        /// <param name = "action">Action to run</param>
        /// <param name = "parameters">Parameters to run the action with</param>
        /// <returns>
        ///   UI worker thread synchronization object
        /// </returns>
        public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
        {
            // The manager's DiagnosticActionKnowledge overload is chosen by the action's type, and
            // its synchronization object is returned to the caller as is.
            var synchronizationObject = ScriptManager.ExecuteAsync(action, parameters);
            return synchronizationObject;
        }

        #endregion
    }
}

/*
 * Exported through MEF, non-shared, as a fix-action executor that picks a back end for each
 * action. An action with an ActionUri goes to the imported script manager. Otherwise an action
 * with a Url goes to the URL manager. An action with neither is logged and yields null. Shutdown
 * passes on to both managers.
 */
using System.ComponentModel.Composition;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL
{
    /// <summary>
    /// this executor machine starts action knowledge execution, i.e., 
    /// cause PS script to start. 
    /// The operation in this module is async
    /// </summary>
    [Export(typeof(IKnowledgeActionExecution<FixActionKnowledge>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class KnowledgeActionExecutor : IKnowledgeActionExecution<FixActionKnowledge>
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        [Import] private IScriptManager _scriptManager;

        [Import] private UrlManager _urlManager;

        #region IKnowledgeActionExecution<FixActionKnowledge>

        public void Initialize()
        {

        }

        /// <summary>
        /// ActionUri takes precedence, so an action that has both an ActionUri and a Url runs as a
        /// script and its Url is ignored.
        /// </summary>
        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters)
        {
            // if we have an Action URI, we execute a script

            if (!string.IsNullOrEmpty(action.Knowledge.ActionUri))
            {
                return _scriptManager.ExecuteAsync(action, parameters);
            }

            if (!string.IsNullOrEmpty(action.Knowledge.Url))
            {
                return _urlManager.ExecuteAsync(action, parameters);
            }
            if(_logger != null)
            {
                _logger.Debug(" The fix action has neither uri nor url!");
            }

            // Callers get null rather than an exception when the action has neither value, so they
            // must check the result before subscribing to it.
            return null;
        }

        public bool CanHandleActionUri(string actionUri)
        {
            // This executor accepts any URI; the real routing happens in ExecuteAsync.
            return true;
        }

        public void Shutdown()
        {
            // The null checks let Shutdown run even when an import was never satisfied.
            if (_scriptManager != null)
            {
                _scriptManager.Shutdown();
            }
            if (_urlManager != null)
            {
                _urlManager.Shutdown();
            }
        }

        #endregion
    }
}

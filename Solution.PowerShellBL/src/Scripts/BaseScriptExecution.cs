/*
 * Abstract base for script executors that forwards Initialize, Shutdown and CanHandleActionUri to
 * an IScriptManager injected by MEF. The import must be satisfied before any of these methods is
 * called, because none of them checks it for null.
 */
using System.ComponentModel.Composition;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    public abstract class BaseScriptExecution 
    {
        [Import] protected IScriptManager ScriptManager;

        #region Implementation of IActionExecution

        public void Initialize()
        {
            ScriptManager.Initialize();
        }

        public void Shutdown()
        {
            ScriptManager.Shutdown();
        }

        #endregion

        public bool CanHandleActionUri(string actionUri)
        {
            return ScriptManager.CanHandleActionUri(actionUri);
        }

    }
}

/*
 * Shared MEF export that runs action scripts on one PowerShell runspace pool, opened in the
 * constructor. Both ExecuteAsync overloads create the synchronization object that matches the
 * action type and pass it to Execute, returning whatever Execute returns. CanHandleActionUri
 * accepts only existing .ps1 files under the configured scripts folder. Shutdown closes and
 * disposes the pool under a static lock. Initialize does nothing, so the pool is usable as soon as
 * the instance exists.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Solution.PowerShellBL.Helper;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Synchronization;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Scripts
{
    [Export(typeof(IScriptManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ScriptManager : IScriptManager
    {
        /// <summary>
        /// Opened once and used for the life of the instance; after Shutdown closes it, it is never
        /// reopened.
        /// </summary>
        private readonly RunspacePool _runspacePool;
        /// <summary>
        /// The lock is static, so Shutdown calls are serialized across every instance, not only
        /// within one.
        /// </summary>
        private static readonly object LockObject = new object();
        [Import] private IScriptCommandHelper _scriptCommandHelper;
        private readonly string _scriptFolder;
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Creating and opening the pool here means that building this object already allocates
        /// PowerShell runspaces.
        /// </summary>
        public ScriptManager()
        {
            _runspacePool = RunspaceFactory.CreateRunspacePool();
            _runspacePool.Open();

            _scriptFolder = ConfigHelper.ScriptsFolder;
        }

        #region Implementation of IScriptExecution<DiagnosticActionKnowledge>

        public ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters)
        {
            if(_logger != null)
            {
                _logger.Trace(">> ScriptManager.ExecuteAsync(Diagnostic Action: {0})", action.Knowledge.Title);
            }
            // The exit trace is written before Execute runs, so it marks when the object was
            // created, not when the script finished.
            var synchObject = new DiagnosticSynchronizationObject(action);
            if (_logger != null)
            {
                _logger.Trace("<< ScriptManager.ExecuteAsync(Diagnostic Action: {0})", action.Knowledge.Title);
            }
            return Execute(synchObject, action, parameters);
                           
        }

        public ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action, params string[] parameters)
        {
            if (_logger != null)
            {
                _logger.Trace(">> ScriptManager.ExecuteAsync(Fix Action: {0})", action.Knowledge.Title);
            }
            var synchObject = new FixSynchronizationObject(action);
            if (_logger != null)
            {
                _logger.Trace("<< ScriptManager.ExecuteAsync(Fix Action: {0})", action.Knowledge.Title);
            }
            return Execute(synchObject, action, parameters);

        }

        #endregion
        #region Implementation of IActionExecution

        /// <summary>
        /// The method is virtual, so a derived manager can apply different acceptance rules.
        /// </summary>
        public virtual bool CanHandleActionUri(string actionUri)
        {
            if(_logger != null)
            {
                _logger.Trace(">> ScriptManager.CanHandleActionUri()");
            }
            try
            {
                // Null, empty and whitespace URIs are rejected before any file-system access.
                if (string.IsNullOrWhiteSpace(actionUri))
                {
                    return false;
                }
                // Path.Combine returns the second argument unchanged when it is a rooted path, so
                // an absolute actionUri bypasses the scripts folder.
                var scriptFile = Path.Combine(_scriptFolder, actionUri);
                // The extension check ignores case, so a name ending in .PS1 passes if the file
                // exists.
                if (actionUri.ToLowerInvariant().EndsWith(".ps1") && File.Exists(scriptFile))
                {
                    if (_logger != null)
                    {
                        _logger.Trace("   {0} can be handled", actionUri);
                    }
                    return true;
                }
                if (_logger != null)
                {
                    _logger.Trace("   {0} is either missing or not a .ps1 file", actionUri);
                }
                return false;
            }
            finally
            {
                // The exit trace is logged on every return path, including the early rejection.
                if (_logger != null)
                {
                    _logger.Trace("<< ScriptManager.CanHandleActionUri()");
                }
            }
        }

        public void Shutdown()
        {
            lock (LockObject)
            {
                if (_logger != null)
                {
                    _logger.Trace(">> ScriptManager.Shutdown");
                }
                // Only an opened pool is closed and disposed; when the state is anything other
                // than Opened, nothing is done.
                if (_runspacePool.RunspacePoolStateInfo.State == RunspacePoolState.Opened)
                {
                    if (_logger != null)
                    {
                        _logger.Debug("   Shutting down PowerShell runspaces");
                    }
                    _runspacePool.Close();
                    _runspacePool.Dispose();
                }
                if(_logger != null)
                {
                    _logger.Trace("<< ScriptManager.Shutdown");
                }
            }
        }

        public void Initialize()
        {

        }

        #endregion
}
}

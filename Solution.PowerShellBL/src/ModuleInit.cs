/*
 * Registers the PowerShell module for cross-module messages on load and routes what arrives.
 * Queries run fix, diagnostic or web actions through services resolved from the application
 * service locator, and the synchronization object they produce is sent back as the reply. Plain
 * commands either shut down the script manager or deserialize a fix payload sent as bytes from
 * another process and run it. Nothing is handled until Initialize has subscribed both handlers.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.PubSub.ProcessBridge;
using MiteVelToolkit.Plugins;
using Solution.PowerShellBL.Helper;
using Solution.PowerShellBL.Interfaces;
using Solution.PowerShellBL.Scripts;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.CommandXME;
using Solution.ServiceCore.Actions;

namespace Solution.PowerShellBL
{
    /// <summary>
    /// Constitute a place for each module DLL to initialize its services, publish/subscribe to global notifications
    /// register with other services etc. It is the first call you get from the App upon load
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        #region Member Fields

        private readonly LoggerEx _logger = LoggerEx.Instance;
        #endregion

        #region Public and Overriden methods

        public void Initialize()
        {
            if (_logger != null)
            {
                _logger.Debug(">>Solution.PowerShellBL is loaded.<<");
            }

            // The debug line above is written on every call, but subscribing happens only while
            // IsInitialized is false, so a repeated call does not register the handlers twice.
            if (!IsInitialized)
            {
                IsInitialized = true;

                // Queries sent to the "Solution.PowerShellBL" name reach
                // AnswerCrossPluginQuestions, and its return value is the reply. Plain commands
                // reach HandleCrossPluginCommands, which sends nothing back.
                CrossModuleCommunication<CrossPluginCommandXME>.SubscribeForQuery("Solution.PowerShellBL", AnswerCrossPluginQuestions);
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(
                    HandleCrossPluginCommands);
            }

        }


        public void ConfigureLocalization()
        {

        }

        public bool IsInitialized { get; set; }

        #endregion

        #region Event Handling

        /// <summary>
        /// Answer cross-plugin command that wants to execute script or knowledge action
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        protected object AnswerCrossPluginQuestions(CrossPluginCommandXME command)
        {
            // Command names must match exactly. An unknown name gives null, and so does data of
            // the wrong type for a diagnostic or web action, because break leads to the final
            // return.
            switch (command.Command)
            {
                case "FixScriptExecution":
                    {
                        // If Data is not a FixAction, the cast gives null and
                        // ExecuteFixActionScript returns null after initializing its helper.
                        return ExecuteFixActionScript(command.Data as FixAction);
                    }
                case "DiagnosticScriptExecution":
                    {
                        var diagExec = AppCore.ApplicationService.GetInstanceOf<IKnowledgeActionExecution<DiagnosticActionKnowledge>>();
                        var action = command.Data as DiagnosticAction;

                        // The service is initialized before the action is checked, so this happens
                        // even when the data is not a DiagnosticAction.
                        diagExec.Initialize();
                        if (action != null)
                        {
                            var synObj = diagExec.ExecuteAsync(action, action.Parameters);

                            if (_logger != null)
                            {
                                _logger.Debug("    Diag Action is Executed.<<");
                            }
                            return synObj;
                        }
                        break;
                    }
                case "WebAction":
                    {
                        var urlExec = AppCore.ApplicationService.GetInstanceOf<UrlManager>();
                        var fixAction = command.Data as FixAction;

                        urlExec.Initialize();
                        if (fixAction != null)
                        {
                            var synObj = urlExec.ExecuteAsync(fixAction, fixAction.Parameters);

                            if (_logger != null)
                            {
                                _logger.Debug("    Web Action is Executed.<<");
                            }
                            return synObj;
                        }
                        break;
                    }
            }

            return null;
        }

        private ActionSynchronizationObject<FixActionKnowledge> ExecuteFixActionScript(FixAction fixAction)
        {
            // The helper is resolved and initialized on every call, before the null check.
            var executionHelper = AppCore.ApplicationService.GetInstanceOf<FixScriptExecution>();

            executionHelper.Initialize();
            
            if(fixAction != null)
            {
                var synObj = executionHelper.ExecuteAsync(fixAction, fixAction.Parameters);

                if (_logger != null)
                {
                    _logger.Debug("    Fix Action is Executed.<<");
                }
                return synObj;
            }
            return null;
        }

        /// <summary>
        /// handle commands from another process. executes a powershell script (fix) 
        /// in the current process in the background
        /// </summary>
        /// <param name="command">Process Bridge command payload</param>
        private void HandleCrossPluginCommands(CrossPluginCommandXME command)
        {
            switch (command.Command)
            {
                // The parentheses around the label do not change the match; it is the plain string
                // "shutdownapp".
                case ("shutdownapp"):
                    {
                        var manager = AppCore.ApplicationService.GetInstanceOf<IScriptManager>();
                        manager.Shutdown();
                        return;
                    }
                case "ExecuteFixActionCommand":
                    {
                        // The bytes must be a BinaryFormatter serialization of a
                        // ScriptExecutionPayload. Any other data type is logged with its runtime
                        // type and the command is dropped.
                        var binaryData = command.Data as Byte[];
                        if (binaryData == null)
                        {
                            _logger.Error("   Data is not byte array but is {0}", command.Data.GetType());
                            return;
                        }
                        _logger.Trace("   Deserializing byte array");
                        // The binder admits only the types listed for a fix payload. Any other
                        // type in the stream makes Deserialize throw a SerializationException,
                        // which is not caught in this method.
                        var payloadObject = new BinaryFormatter { Binder = new ScriptExecutionPayloadBinder() }.Deserialize(new MemoryStream(binaryData));
                        _logger.Trace("   Casting to ScriptExecutionPayload");
                        // The binder also admits member types such as FixActionKnowledge as the
                        // top-level object, and in that case the cast yields null and null is what
                        // gets passed on to Execute.
                        var payload = payloadObject as ScriptExecutionPayload;
                        _logger.Trace("   Executing fix action based on payload data");
                        FixActionExecutionHelper.Execute(payload);
                        break;
                    }

            }
        }

        #endregion


    }
}

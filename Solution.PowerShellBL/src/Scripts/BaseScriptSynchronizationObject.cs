/*
 * A serializable synchronization object that drives one PowerShell invocation and gathers what it
 * returns. BeginLaunch creates the output collection, hooks the invocation-state event, and starts
 * the pipeline asynchronously. RetrieveResults turns each output object into its string form, and
 * LogError gathers the failure reason and the error records into Exceptions. The PowerShell
 * instance and its output are excluded from serialization, so a deserialized copy carries only the
 * base-class data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
namespace Solution.PowerShellBL.Scripts
{
    [Serializable]
    public partial class BaseScriptSynchronizationObject<T> : ActionSynchronizationObject<T> where T : ActionKnowledge
    {
        [NonSerialized]
        private PSDataCollection<PSObject> _output;
        [NonSerialized]
        private PowerShell _powerShell;
        /// <summary>
        /// A property instead of a field, so the logger singleton is read each time and nothing
        /// about it is serialized.
        /// </summary>
        private LoggerEx _logger
        {
            get { return LoggerEx.Instance; }
        }

        /// <summary>
        /// A settable flag; nothing shown in this class reads or sets it.
        /// </summary>
        public bool DidNotRun { get; set; }

        public BaseScriptSynchronizationObject(KnowledgeAction<T> action)
            : base(action)
        {
        }

        public void Initialize(PowerShell powerShell)
        {
            _powerShell = powerShell;
            // Subscribing here, before BeginLaunch invokes the pipeline, ensures that no state
            // change from the run is missed.
            _powerShell.InvocationStateChanged += PowerShellInvocationStateChanged;
        }

        private void RetrieveResults()
        {
            // The array has exactly one slot per output item, so positions match; an output of
            // object, null, object becomes its string form, an empty string, then its string form.
            Results = new object[_output.Count];
            for (int i = 0; i < _output.Count; i++)
            {
                var msg = _output[i];
                if (msg == null)
                {
                    if (_logger != null)
                    {
                        _logger.Debug("   Error - return value {0} is null", i);
                    }

                    Results[i] = "";
                    continue;
                }
                Results[i] = msg.ToString();
            }
        }

        private void LogError(PSDataCollection<ErrorRecord> errors, Exception reason)
        {
            var errorList = new List<Exception>();

            if (reason != null)
            {
                if (_logger != null)
                {
                    _logger.ErrorException("PowerShell logged the following exception:", reason);
                }
                errorList.Add(reason);
            }

            // The errors collection must not be null, because its Count is read without a check.
            if (errors.Count > 0)
            {
                if (_logger != null)
                {
                    _logger.Debug("PowerShell script failed with the following errors:");
                }

                foreach (ErrorRecord errorRecord in errors)
                {
                    if (_logger != null)
                    {
                        _logger.Debug(">>>>errorRecord.Exception: {0}",
                                      errorRecord.Exception);
                    }
                }

                errorList.AddRange(errors.Select(e => e.Exception));
            }

            // Exceptions is replaced, not appended to; the reason comes first, followed by each
            // record's exception, and with no reason and no errors it becomes an empty array, not
            // null.
            Exceptions = errorList.ToArray();
        }

        public void BeginLaunch(PowerShell powerShell)
        {
            _output = new PSDataCollection<PSObject>();
            Initialize(powerShell);
            // The output collection is created before the invocation starts, so results stream
            // into it as the script runs; the input is null and the IAsyncResult is kept in
            // Result.
            Result = powerShell.BeginInvoke<PSObject, PSObject>(null, _output);
        }
    }
}

/*
 * Wraps fix knowledge as an action that records its problem and symptom IDs, whether it is
 * running, and a callback that FixActionCompleted fires once the fix finishes.
 */
using System;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Actions
{
    /// <summary>
    /// An action to be taken to solve a diagnostic.
    /// </summary>
    [Serializable]
    public class FixAction : KnowledgeAction<FixActionKnowledge>
    {
        #region Properties

        public FixAction(FixActionKnowledge fix)
            : base(fix)
        {
        }

        public Action<ActionSynchronizationObject<FixActionKnowledge>> OnFixActionCompletedCallback;

        public bool FixActionRunning { get; set; }

        public string ProblemId { get; set; }

        public string SymptomId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clears FixActionRunning before the callback runs, so the callback already sees the fix
        /// as stopped; with no callback set, only the flag changes.
        /// </summary>
        public void FixActionCompleted(ActionSynchronizationObject<FixActionKnowledge> sync)
        {
            FixActionRunning = false;
            if (OnFixActionCompletedCallback != null)
            {
                OnFixActionCompletedCallback.Invoke(sync);
            }
        }

        #endregion

        #region IDisposable implementation

        public override void Dispose()
        {
            // Dropping the callback first means a completion reported after disposal only resets
            // the flag.
            OnFixActionCompletedCallback = null;
            base.Dispose();
        }

        #endregion
    }
}

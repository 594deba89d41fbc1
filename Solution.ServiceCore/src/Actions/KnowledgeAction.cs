using System;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Actions
{
    /// <summary>
    /// An action to be taken to solve a diagnostic.
    /// </summary>
    /// <typeparam name="T">The knowledge element to which this action pertains.</typeparam>
    [Serializable]
    public class KnowledgeAction<T> : BaseAction where T : ActionKnowledge
    {
        #region Properties

        /// <summary>
        /// Knowledge is fixed here: it has no public setter and survives Dispose.
        /// </summary>
        public KnowledgeAction(T knowledge)
        {
            Knowledge = knowledge;
        }

        public IKnowledgeActionExecution<T> ActionExecution { get; set; }

        public ActionSynchronizationObject<T> SynchronizationObject { get; set; }

        /// <summary>
        /// Inner action element knowledge.
        /// </summary>
        public T Knowledge { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// ActionExecution must be set first, and it is null after Dispose. The action to run is
        /// passed explicitly, not taken from this instance.
        /// </summary>
        public ActionSynchronizationObject<T> ExecuteAsync(KnowledgeAction<T> action, params string[] parameters)
        {
            return ActionExecution.ExecuteAsync(action, parameters);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Only drops references; Knowledge is kept.
        /// </summary>
        public override void Dispose()
        {
            ActionExecution = null;
            SynchronizationObject = null;
        }

        #endregion
    }
}

using System;
using Solution.ServiceCore.Actions;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Synchronization
{
    /// <summary>
    /// Base synchronization object used with an Action.
    /// </summary>
    [Serializable]
    public abstract class ActionSynchronizationObject<T> : BaseSynchronizationObject where T : ActionKnowledge
    {
        /// <summary>
        /// The action is fixed at construction; Knowledge is set separately and is not taken from
        /// the action.
        /// </summary>
        protected ActionSynchronizationObject(KnowledgeAction<T> action)
        {
            Action = action;
        }

        public T Knowledge { get; set; }

        public KnowledgeAction<T> Action { get; private set; }

        /// <summary>
        /// Asynchronous result.
        /// </summary>
        public IAsyncResult Result { get; set; }

        public object Tag { get; set; }

        protected virtual void AbortAction()
        {
        }
    }

    /// <summary>
    /// A custom synchronization object that contains an asynchronous result.
    /// </summary>
    public class SimpleSynchronizationObject : ActionSynchronizationObject<FixActionKnowledge>
    {
        /// <summary>
        /// Concrete form for fix actions, with no members of its own.
        /// </summary>
        public SimpleSynchronizationObject(KnowledgeAction<FixActionKnowledge> action)
            : base(action)
        {
        }
    }
}

using System;

namespace Solution.ServiceCore.Actions
{
    /// <summary>
    /// An action to be taken to solve a diagnostic.
    /// </summary>
    [Serializable]
    public abstract class BaseAction : IDisposable
    {
        #region Properties

        protected BaseAction()
        {
        }

        public string[] Parameters { get; set; }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// No-op by default; subclasses override it to drop their references and call this base.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}

/*
 * Shared state for an asynchronous task: a title, result objects and collected exceptions, plus
 * Started and Completed events whose handlers run synchronously on the raising thread. Abort
 * defers to AbortTask, which does nothing unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;

namespace Solution.ServiceCore.Synchronization
{
    /// <summary>
    /// A base synchronization object for tasks and asynchronous actions.
    /// </summary>
    [Serializable]
    public abstract class BaseSynchronizationObject : Observable
    {
        #region Properties

        public string TaskTitle { get; set; }

        public object[] Results { get; set; }

        private readonly List<Exception> _exceptions = new List<Exception>();
        public Exception[] Exceptions
        {
            // Returns a copy, so editing the array leaves the stored exceptions unchanged.
            get { return _exceptions.ToArray(); }
            set
            {
                // A null value throws from AddRange after the list has already been cleared.
                _exceptions.Clear();
                _exceptions.AddRange(value);
            }
        }

        #endregion

        #region Events

        public delegate void SynchronizationEventHandler(BaseSynchronizationObject sync);

        public event SynchronizationEventHandler Started;
        public event SynchronizationEventHandler Completed;

        protected virtual void AbortTask()
        {
        }

        #endregion

        #region Methods

        public void Abort()
        {
            AbortTask();
        }

        protected virtual void RaiseStarted()
        {
            if (Started != null)
            {
                Started(this);
            }
        }

        public virtual void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this);
            }
        }

        public void AddCustomException(string message)
        {
            // The message is wrapped in a SystemException so it sits alongside real exceptions in
            // Exceptions.
            _exceptions.Add(new SystemException(message));
        }

        #endregion
    }
}

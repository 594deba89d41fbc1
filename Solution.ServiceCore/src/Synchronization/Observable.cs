/*
 * Base class giving subclasses a PropertyChanged event that they raise by property name through
 * OnPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Solution.ServiceCore.Synchronization
{
    [Serializable]
    public abstract class Observable : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Fires when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the handler once means a subscriber removed on another thread after the null
            // check cannot make the call hit null.
            var tempHandler = PropertyChanged;
            if (tempHandler != null)
                tempHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}

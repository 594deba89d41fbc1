using System;
using System.Windows.Input;
using MiteVelToolkit.StateManager;

namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// A command that runs a delegate. It can't run while its lock type is held in
    /// AppCore.StateManager, nor when its own condition says no.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute)
            : this(execute, LockType.None)
        {
        }

        public DelegateCommand(Action execute, LockType lockType)
            : base(o => execute(), null, lockType)
        {
        }

        public DelegateCommand(Action execute, Func<object, bool> canExecute)
            : base(o => execute(), canExecute, LockType.None)
        {
        }
    }

    /// <summary>
    /// A command that runs a delegate with the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly LockType _lockType;

        public DelegateCommand(Action<T> execute)
            : this(execute, null, LockType.None)
        {
        }

        public DelegateCommand(Action<T> execute, LockType lockType)
            : this(execute, null, lockType)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
            : this(execute, canExecute, LockType.None)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute, LockType lockType)
        {
            _execute = execute;
            _canExecute = canExecute;
            _lockType = lockType;
        }

        /// <summary>
        /// WPF asks again whenever its command manager suggests it (input, focus, an explicit
        /// InvalidateRequerySuggested).
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            var stateManager = App.AppCore.AppCore.StateManager;
            if (_lockType != LockType.None && stateManager != null && stateManager.IsLocked(_lockType))
            {
                return false;
            }
            return _canExecute == null || _canExecute(parameter == null ? default(T) : (T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}

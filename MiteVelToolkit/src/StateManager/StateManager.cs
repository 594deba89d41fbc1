using System.Collections.Generic;

namespace MiteVelToolkit.StateManager
{
    /// <summary>
    /// Keeps which kinds of work are running, so that a second one of the same kind is refused
    /// and the commands that depend on it are disabled until it ends. Each lock type has at most
    /// one owner; the owner may ask again.
    /// </summary>
    public class StateManager
    {
        private readonly Dictionary<LockType, object> _owners = new Dictionary<LockType, object>();

        /// <summary>
        /// Takes the lock for owner. False when another owner holds it.
        /// </summary>
        public bool RequestLock(object owner, LockType lockType)
        {
            if (lockType == LockType.None)
            {
                return true;
            }
            lock (_owners)
            {
                object current;
                if (_owners.TryGetValue(lockType, out current) && !ReferenceEquals(current, owner))
                {
                    return false;
                }
                _owners[lockType] = owner;
                return true;
            }
        }

        public bool IsLocked(LockType lockType)
        {
            lock (_owners)
            {
                return _owners.ContainsKey(lockType);
            }
        }

        public void ReleaseLock(LockType lockType)
        {
            lock (_owners)
            {
                _owners.Remove(lockType);
            }
        }
    }
}

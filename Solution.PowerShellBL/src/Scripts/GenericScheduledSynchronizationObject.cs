/*
 * Synchronization object built from a BaseAction, adding no state or behavior beyond
 * BaseSynchronizationObject.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;

namespace Solution.PowerShellBL.Scripts
{
    public class GenericScheduledSynchronizationObject : BaseSynchronizationObject
    {
        #region Ctor

        public GenericScheduledSynchronizationObject(BaseAction action)
        {
            
        }

        #endregion

    }
}

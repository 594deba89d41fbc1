using System.Management.Automation;

namespace Solution.PowerShellBL.Scripts
{
    public partial class BaseScriptSynchronizationObject<T>
    {
        /// <summary>
        /// When the script has ended (completed, failed or stopped), its output becomes Results,
        /// its errors and the reason it failed become Exceptions, and the object completes.
        /// </summary>
        private void PowerShellInvocationStateChanged(object sender, PSInvocationStateChangedEventArgs e)
        {
            var state = e.InvocationStateInfo.State;
            if (state != PSInvocationState.Completed && state != PSInvocationState.Failed && state != PSInvocationState.Stopped)
            {
                return;
            }

            _powerShell.InvocationStateChanged -= PowerShellInvocationStateChanged;
            RetrieveResults();
            LogError(_powerShell.Streams.Error, e.InvocationStateInfo.Reason);
            _powerShell.Dispose();
            RaiseCompleted();
        }
    }
}

using System.Runtime.InteropServices;

namespace AdvancedToolsBL.HardwareDiagnostic.SeagateWcf
{
    /// <summary>
    /// Keeps the computer from sleeping or hibernating while a drive test runs.
    /// </summary>
    public class AccFunction
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// true keeps the system awake, false lets it sleep again. Off Windows there is nothing to
        /// hold.
        /// </summary>
        public void disableStandbyHibernate(bool disable)
        {
            try
            {
                SetThreadExecutionState(disable ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
            }
            catch (System.Exception)
            {
            }
        }
    }
}

using System;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// This class is used to pass data
    /// </summary>
    public class InstallCompletedStatusEventArgs : EventArgs
    {
        /// <summary>
        /// If the All process is completed successfully return true else return false
        /// </summary>
        public bool IsSucceed { get; set; }
    }
}

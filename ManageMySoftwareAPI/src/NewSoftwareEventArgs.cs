using System;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// This class is used to pass datas
    /// </summary>
    public class NewSoftwareEventArgs : EventArgs
    {
        /// <summary>
        /// The value represents the new updates
        /// </summary>
        public SoftwareItem SoftwareItem
        {
            get;
            set;
        }
    }
}

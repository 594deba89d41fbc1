using System;

namespace ManageMyUpdateBL {
    /// <summary>
    /// Represents the status of a check item.
    /// </summary>
    public class UpdateStatus {

        /// <summary>
        /// Gets or sets the epid of the check item.
        /// </summary>
        public String EPID { get; set; }

        /// <summary>
        /// Gets or sets the action when checking for updates. 
        /// </summary>
        public bool CheckStatus { get; set; }

    }
}

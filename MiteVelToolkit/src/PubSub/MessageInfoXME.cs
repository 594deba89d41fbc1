using System.Collections.Generic;

namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// Tells the software page (EventTarget "-managemysoftware") which of its programs the update
    /// check found updates for, or installed.
    /// </summary>
    public class MessageInfoXME : BaseXME
    {
        public List<UpdateSoftware> SoftwareList { get; set; }
    }

    /// <summary>A program of the software catalog (SMID) that an update is about.</summary>
    public class UpdateSoftware
    {
        public string SMID { get; set; }
        public string XSMDFPath { get; set; }
        public string IconPath { get; set; }
        public string Version { get; set; }

        /// <summary>True when an update is available, false once it is installed.</summary>
        public bool UpdateFlag { get; set; }
    }
}

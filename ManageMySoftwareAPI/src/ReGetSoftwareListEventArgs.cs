using System;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// Indicate that the software list needs to be got again
    /// </summary>
    public delegate void ReGetSoftwareListEventHandler(object sender, System.EventArgs e);
}

namespace AdvancedToolsAPI
{
    /// <summary>
    /// Interface for VRC.
    /// </summary>
    public interface IVRC
    {
        /// <summary>
        /// launch VRC
        /// </summary>
        void LaunchVRC();

        /// <summary>
        /// query whether VRC is avaliable or not
        /// </summary>
        bool IsVRCAvail();

        /// <summary>
        /// event will be called when vrc finish executing.
        /// </summary>
        event VRCFinishedEventHandler VRCFinishEvent;
    }

    /// <summary>
    /// No arguments are passed, so handlers learn only that the VRC run finished.
    /// </summary>
    public delegate void VRCFinishedEventHandler();
}

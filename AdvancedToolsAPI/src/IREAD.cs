namespace AdvancedToolsAPI
{
    /// <summary>
    /// interface for READ
    /// </summary>
    public interface IREAD
    {
        /// <summary>
        /// launch READ tool
        /// </summary>
        void LaunchREAD();


        /// <summary>
        /// whether read avaliable
        /// </summary>
        bool IsREADAvail();

        /// <summary>
        /// event when READ finish.
        /// </summary>
        event READFinishedEventHandler READFinishEvent;

    }

    /// <summary>
    /// Handlers get no result, so any outcome of the READ tool must be queried separately.
    /// </summary>
    public delegate void READFinishedEventHandler();
}

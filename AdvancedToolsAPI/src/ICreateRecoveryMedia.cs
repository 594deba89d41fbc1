namespace AdvancedToolsAPI
{
    /// <summary>
    /// Interface for Create recovery media menu item.
    /// </summary>
    public interface ICreateRecoveryMedia
    {
        /// <summary>
        /// launch create recovery media
        /// </summary>
        void LaunchCRM();

        /// <summary>
        /// whether create recovery media avaliable
        /// </summary>
        bool IsCRMAvail();

        /// <summary>
        /// event which be called when Create Recovery Media finish.
        /// </summary>
        event CRMFinishEventHandler CRMFinishEvent;


    }

    /// <summary>
    /// Carries no arguments, so subscribers learn only that media creation ended, not whether it
    /// succeeded.
    /// </summary>
    public delegate void CRMFinishEventHandler();
}

namespace ManageMyUpdateBL.UpdateMechanism
{
    /// <summary>
    /// Priority for finding updates
    /// </summary>
    public enum Priority
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Normal update
        /// </summary>
        Normal = 1,
        /// <summary>
        /// Critical for the working of the system
        /// </summary>
        Critical = 2,
    }
}

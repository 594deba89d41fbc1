namespace LearnBL
{
    /// <summary>
    /// Operational enum.
    /// </summary>
    public enum OperationEnum
    {
        /// <summary>
        /// Add operation.
        /// </summary>
        Add = 0,
        /// <summary>
        /// Update Operation.
        /// </summary>
        Update = 1,
        /// <summary>
        /// Delete Operation.
        /// </summary>
        Delete = 2
    }
}

namespace AdvancedToolsBL
{
    using AdvancedToolsBL.WcfAgent;

    /// <summary>
    /// P1 state tracking
    /// </summary>
    public enum P1State
    {
        /// <summary>
        /// P1 state status is undetermined.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// P1 state has not been determined.
        /// </summary>
        NotQueried = 1,

        /// <summary>
        /// P1 state has been determined to be valid.
        /// </summary>
        Valid = 2,

        /// <summary>
        /// P1 state has been determined to be invalid.
        /// </summary>
        Invalid = 3,
    }

    /// <summary>
    /// Recovery partition status
    /// </summary>
    public enum Win7RecoveryPartition
    {
        /// <summary>
        /// Recovery partition is present
        /// </summary>
        Present = 1,

        /// <summary>
        /// Recovery partition is not present
        /// </summary>
        NonPresent = 2,

        /// <summary>
        /// Has recovery partition, but not win7
        /// </summary>
        PresentNonWin7 = 4,

        /// <summary>
        /// Recovery partition is unknown
        /// </summary>
        Unknown = 8,
    }     
}

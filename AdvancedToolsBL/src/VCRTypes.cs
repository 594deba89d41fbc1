namespace AdvancedToolsBL
{
    /// <summary>
    /// The recovery tools launched from the recovery page.
    /// </summary>
    public enum VCRExeType
    {
        Read,
        Crm,
        CheckRecoveryPartition,
    }

    /// <summary>
    /// What the recovery tools' installer is doing, if anything.
    /// </summary>
    public enum VCRRunningType
    {
        install,
        uninstall,
        unknown,
    }
}

namespace ManageMyUpdateBL.UpdateMechanism
{
    /// <summary>
    /// What a self-heal check found, as the mechanisms' GetAvailableUpdates return it: the values
    /// match AvailableUpdatesResult (no update, automatic updates), and an error has the top bit.
    /// </summary>
    public enum UpdateNotifyCode : uint
    {
        CheckUpdateResult_NoUpdateAvaiable = 0x0,
        CheckUpdateResult_AutoUpdateAvaiable = 0x8,
        CheckUpdateResult_Error = 0x80000000
    }
}

namespace MiteVelToolkit.APIs.PELVOVANUpdate
{
    /// <summary>
    /// What the check for a new version of the product found. The pages name the same states
    /// differently; the aliases keep one value per state. A check that could not find a new
    /// version (Failed) opens the update list as one that found none does.
    /// </summary>
    public enum SelfUpdateStatus
    {
        NotFound,
        UnHasNewVersion = NotFound,
        NO_SELFUPDATE_AVAILABLE = NotFound,
        Failed = NotFound,

        Found,
        HasNewVersion = Found,
        Available = Found,
        SELFUPDATE_PROMPT = Found
    }
}

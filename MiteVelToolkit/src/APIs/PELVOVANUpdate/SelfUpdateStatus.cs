namespace MiteVelToolkit.APIs.PELVOVANUpdate
{
    /// <summary>
    /// What the check for a new version of the product found. The pages name the same states
    /// differently; the aliases keep one value per state.
    /// </summary>
    public enum SelfUpdateStatus
    {
        NotFound,
        UnHasNewVersion = NotFound,
        NO_SELFUPDATE_AVAILABLE = NotFound,

        Found,
        HasNewVersion = Found,
        Available = Found,
        SELFUPDATE_PROMPT = Found,

        /// <summary>The check itself failed.</summary>
        Failed
    }
}

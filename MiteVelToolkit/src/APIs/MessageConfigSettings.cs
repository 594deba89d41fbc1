namespace MiteVelToolkit.APIs
{
    /// <summary>
    /// The user's notice settings, as far as the update check reads them: whether new information
    /// is to be announced at regular intervals.
    /// </summary>
    public class MessageConfigSettings
    {
        public bool NotifyNewInfoAtRegularIntervals { get; set; }
    }
}

namespace ContactAndSupportAPI
{
    /// <summary>The contacts of this machine's region and language, and what a click on one does.</summary>
    public interface IContactAndSupport
    {
        ContactInformation GetContactInformation();

        /// <summary>Opens the contact's link; the manual opens on the manual page.</summary>
        void ExecuteContactAction(Contact contact);
    }

    /// <summary>
    /// The support pages of the help menu. A link is empty where this machine's region has none,
    /// and its entry is then hidden.
    /// </summary>
    public interface IContactAndSupportPelvovanUpdateLinks
    {
        string SupportWebsiteURL { get; }
        string TroubleshootingURL { get; }
        string SupportByProductURL { get; }

        /// <summary>The battery care site (BatterySection's URL), which one-click care's battery item opens.</summary>
        string BatteryCareURL { get; }

        void LaunchSupportWebsite();
        void LaunchTroubleshootingWebsite();
        void LaunchSupportByProduct();
    }
}

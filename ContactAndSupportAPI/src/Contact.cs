namespace ContactAndSupportAPI
{
    /// <summary>What a contact is; the manual and the registration have their own entries.</summary>
    public enum ContactId
    {
        OtherLink,
        Manual,
        Register
    }

    /// <summary>
    /// One entry of a contact list: the page or file it opens, and its picture. For the manual,
    /// ImagePath is the manual's file on this machine.
    /// </summary>
    public class Contact
    {
        public ContactId ContactId { get; set; }
        public string LinkUrl { get; set; }
        public string ImagePath { get; set; }
    }

    /// <summary>The contact lists, one per page of the contact and support hub.</summary>
    public class ContactInformation
    {
        public ContactInformation()
        {
            ContactSony = new Contact[0];
            OnTheWeb = new Contact[0];
            SonyPartners = new Contact[0];
            MyPELVOVAN = new Contact[0];
        }

        public Contact[] ContactSony { get; set; }
        public Contact[] OnTheWeb { get; set; }
        public Contact[] SonyPartners { get; set; }

        /// <summary>The manual, the registration and warranty, and other links of this machine.</summary>
        public Contact[] MyPELVOVAN { get; set; }
    }
}

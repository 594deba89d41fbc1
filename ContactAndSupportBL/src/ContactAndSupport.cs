/*
 * Builds the contact and support hub's lists and links from the Contacts.xml file in the current
 * language folder, and acts on a clicked contact. Every link getter and launch calls LoadContacts
 * afresh, so nothing is cached and each access costs a file read. GetContactInformation reads once
 * and fills all four lists from that one root. A click on the manual goes through cross-module
 * messaging; every other link goes to the browser service.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using ContactAndSupportAPI;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;

namespace ContactAndSupportBL
{
    /// <summary>
    /// Reads the contacts from Contacts.xml in the current language's folder, on every call, so a
    /// change of language or file is seen at once:
    /// &lt;Contacts&gt;
    ///   &lt;ContactSony|OnTheWeb|SonyPartners|MyPELVOVAN&gt;&lt;Contact Id="Manual" LinkUrl="..." ImagePath="..."/&gt;...&lt;/...&gt;
    ///   &lt;SupportSection&gt;&lt;SupportWebsite&gt;url&lt;/SupportWebsite&gt;&lt;OnlineTroubleshootingHelp&gt;url&lt;/OnlineTroubleshootingHelp&gt;
    ///     &lt;DownloadSoftwareAndDrivers&gt;url&lt;/DownloadSoftwareAndDrivers&gt;&lt;/SupportSection&gt;
    ///   &lt;BatterySection&gt;&lt;URL&gt;battery care site&lt;/URL&gt;...&lt;/BatterySection&gt;
    /// &lt;/Contacts&gt;
    /// A missing or unreadable file gives empty lists and no links.
    /// </summary>
    [Export(typeof(IContactAndSupport))]
    [Export(typeof(IContactAndSupportPelvovanUpdateLinks))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ContactAndSupport : IContactAndSupport, IContactAndSupportPelvovanUpdateLinks
    {
        public const string CONTACTS_FILE_NAME = "Contacts.xml";
        /// <summary>
        /// Sent as the OpenManualXME's EventTarget, together with the manual's file path as
        /// HtmlFilePath.
        /// </summary>
        private const string MANUAL_EVENT_TARGET = "-openmanualhtml";

        [Import]
        private ILocalizationSupport _localizationSupport;

        [Import]
        private ILaunchBrowser _launchBrowser;

        public ContactInformation GetContactInformation()
        {
            XmlElement root = LoadContacts();
            return new ContactInformation
            {
                ContactSony = ReadContacts(root, "ContactSony"),
                OnTheWeb = ReadContacts(root, "OnTheWeb"),
                SonyPartners = ReadContacts(root, "SonyPartners"),
                MyPELVOVAN = ReadContacts(root, "MyPELVOVAN")
            };
        }

        /// <summary>
        /// The manual is shown on the manual page of the suite; every other link opens in the
        /// user's browser. A contact without a link does nothing.
        /// </summary>
        public void ExecuteContactAction(Contact contact)
        {
            // A null contact is ignored, and so is one whose LinkUrl is missing or empty;
            // GetAttribute yields an empty string for an absent attribute.
            if (contact == null || string.IsNullOrEmpty(contact.LinkUrl))
            {
                return;
            }

            if (contact.ContactId == ContactId.Manual)
            {
                CrossModuleCommunication<OpenManualXME>.Publish(new OpenManualXME { EventTarget = MANUAL_EVENT_TARGET, HtmlFilePath = contact.LinkUrl });
            }
            else
            {
                _launchBrowser.LaunchBrowser(contact.LinkUrl);
            }
        }

        public string SupportWebsiteURL
        {
            get { return ReadSupportLink("SupportWebsite"); }
        }

        public string TroubleshootingURL
        {
            get { return ReadSupportLink("OnlineTroubleshootingHelp"); }
        }

        public string SupportByProductURL
        {
            get { return ReadSupportLink("DownloadSoftwareAndDrivers"); }
        }

        public string BatteryCareURL
        {
            get { return ReadSupportLink("URL", "BatterySection"); }
        }

        public void LaunchSupportWebsite()
        {
            _launchBrowser.LaunchBrowser(SupportWebsiteURL);
        }

        public void LaunchTroubleshootingWebsite()
        {
            _launchBrowser.LaunchBrowser(TroubleshootingURL);
        }

        public void LaunchSupportByProduct()
        {
            _launchBrowser.LaunchBrowser(SupportByProductURL);
        }

        private XmlElement LoadContacts()
        {
            string path = Path.Combine(_localizationSupport.GetLangPath(), CONTACTS_FILE_NAME);
            try
            {
                if (File.Exists(path))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(path);
                    return doc.DocumentElement;
                }
            }
            catch (XmlException)
            {
            }
            // Only XmlException is caught, so a malformed file yields null and therefore empty
            // results, while other reading errors reach the caller. A missing file also returns
            // null.
            return null;
        }

        private static Contact[] ReadContacts(XmlElement root, string listName)
        {
            // The indexer takes the first child element with that name. A missing root or list
            // gives an empty array, never null.
            XmlElement list = root == null ? null : root[listName];
            if (list == null)
            {
                return new Contact[0];
            }

            // Only Contact children count. Id parses case-insensitively, so "manual" becomes
            // Manual. An absent or unknown Id falls back to OtherLink, and a numeric Id such as
            // "1" also parses, here to Manual.
            return list.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Contact").Select(e =>
            {
                ContactId id;
                return new Contact
                {
                    ContactId = Enum.TryParse(e.GetAttribute("Id"), true, out id) ? id : ContactId.OtherLink,
                    LinkUrl = e.GetAttribute("LinkUrl"),
                    ImagePath = e.GetAttribute("ImagePath")
                };
            }).ToArray();
        }

        private string ReadSupportLink(string name, string section = "SupportSection")
        {
            XmlElement root = LoadContacts();
            // Looks only at the first matching section and at its first matching child.
            // BatteryCareURL passes BatterySection and URL; the other links use the default
            // SupportSection. The text is trimmed, and anything missing gives string.Empty.
            XmlElement link = root == null || root[section] == null ? null : root[section][name];
            return link == null ? string.Empty : link.InnerText.Trim();
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.Linq;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.App;
using ContactAndSupportAPI;
using MiteVelToolkit.Plugins;
using ContactAndSupportPL.View;
using MiteVelToolkit;
using MiteVelToolkit.Localization;
using System.Windows.Threading;


namespace ContactAndSupportPL.ViewModel
{
    /// <summary>
    /// Shared, so the module initializer and views work on the same contact data.
    /// </summary>
    [Export(typeof(ContactAndSupportViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ContactAndSupportViewModel : BaseViewModel
    {
        private const string MANUAL_CONTACT_EVENT_TARGET = "manualcontact";

        private readonly IContactAndSupport _contactAndSupport;

        //Localizable String Service object for Contact and Support Plugin
        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        //Contructor used to populate the VO model based on the XML object information
        [ImportingConstructor]
        public ContactAndSupportViewModel(IContactAndSupport contactAndSupport)
        {
            _contactAndSupport = contactAndSupport;

            // Contact information is loaded once at construction; later changes are not picked up.
            ContactAndSupportInfo = _contactAndSupport.GetContactInformation();
            ContactAndSupportOtherInfo = new ContactAndSupportAPI.ContactInformation();
            // Keeps only the OtherLink entries so the other-links list holds only those; a null
            // MyPELVOVAN throws here.
            ContactAndSupportOtherInfo.MyPELVOVAN = ContactAndSupportInfo.MyPELVOVAN.Where(x =>
                                                                x.ContactId == ContactId.OtherLink).ToArray();
        }

        #region Properties

        //Populating "<ContactInformation>" values
        public ContactInformation ContactAndSupportInfo { get; set; }
        public ContactInformation ContactAndSupportOtherInfo { get; set; }

        // Page type to navigate this page to (used in the view only).
        // The view page can be set from outside to support also showing the eng.page
        public ContactType ContactViewType { get; set; }

        /// <summary>
        /// Supports the about this software page showing filter lists.
        /// </summary>
        public string FilterPluginTitle
        {
            get
            {
                string resKey = string.Empty;

                // An unlisted ContactViewType leaves the key empty, and that empty key goes to the
                // localization service.
                switch (ContactViewType)
                {
                    case ContactType.ContactSony:
                        // '06.20_PageTitle_C' = 'Contact Sony'
                        resKey = "06.20_PageTitle_C";
                        break;
                    case ContactType.OnTheWeb:
                        // '06.30_PageTitle_C' = 'Sony on the Web'
                        resKey = "06.30_PageTitle_C";
                        break;
                    case ContactType.SonyPartners:
                        // '06.40_PageTitle_C' = 'Sony Partners'
                        resKey = "06.40_PageTitle_C";
                        break;
                    case ContactType.MyPELVOVAN:
                        //'09.04_PageTitle_C' = 'My PELVOVAN'
                        //'09.04_PageTitle_C1' = 'PELVOVAN Support'
                        resKey = MyPELVOVANWarrantyContact == null ? "09.04_PageTitle_C" : "09.04_PageTitle_C1";
                        break;
                }

                return this._localizationService.GetLocalizedResource<string>("ContactAndSupport", resKey);
            }
        }

        /// <summary>
        /// Always empty; this page has no filter description.
        /// </summary>
        public string FilterPluginDescription
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Provides the Manual contact.
        /// </summary>
        public Contact MyPELVOVANManualContact
        {
            get
            {
                Contact value = null;
                // The first Manual entry wins; null when there is none. Setter is ignored.
                foreach (Contact contactItem in ContactAndSupportInfo.MyPELVOVAN)
                {
                    if (contactItem.ContactId == ContactId.Manual)
                    {
                        value = contactItem;
                        break;
                    }
                }
                return value;
            }
            set
            {
            }
        }

        /// <summary>
        /// Provides the Warranty Contact.
        /// </summary>
        public Contact MyPELVOVANWarrantyContact
        {
            get
            {
                Contact value = null;
                // The first Register entry wins; null when none exists. Setter is ignored.
                foreach (Contact contactItem in ContactAndSupportInfo.MyPELVOVAN)
                {
                    if (contactItem.ContactId == ContactId.Register)
                    {
                        value = contactItem;
                        break;
                    }
                }

                return value;
            }
            set
            {
            }
        }

        /// <summary>
        /// Provides the Other Contact.
        /// </summary>
        public Contact MyPELVOVANOtherContact
        {
            get
            {
                Contact value = null;
                // The first OtherLink entry wins; null when none exists. Setter is ignored.
                foreach (Contact contactItem in ContactAndSupportInfo.MyPELVOVAN)
                {
                    if (contactItem.ContactId == ContactId.OtherLink)
                    {
                        value = contactItem;
                        break;
                    }
                }

                return value;
            }
            set
            {
            }
        }
        #endregion

        #region MethodsActions
        public void ExecuteContactAction(ContactAndSupportAPI.Contact contact)
        {
            // Null contacts and empty links are dropped, so callers may pass a lookup result
            // straight in.
            if (contact != null && !string.IsNullOrEmpty(contact.LinkUrl))
            {
                this._contactAndSupport.ExecuteContactAction(contact);
            }
        }

        public void LaunchManual()
        {
            // Without a Manual contact the launch does nothing.
            Contact manual = MyPELVOVANManualContact;
            if (manual != null)
                _contactAndSupport.ExecuteContactAction(manual);
        }

        public void ExecuteSupportSiteAction(ContactId id)
        {
            // Get the Troubleshooting Item:
            Contact itemRequested = null;
            // Searches only the OnTheWeb list; an id that is not there reaches
            // ExecuteContactAction as null and is ignored.
            foreach (Contact contact in this.ContactAndSupportInfo.OnTheWeb)
            {
                if (contact.ContactId == id)
                {
                    itemRequested = contact;
                    break;
                }
            }

            this.ExecuteContactAction(itemRequested);
        }

        /// <summary>
        /// Performed an async navigation to the 'PELVOVANManualView'.
        /// This method is invoked by Module Initializer when it hanldes the Cross-Module Computation Event
        /// '-OpenManualHtml'            
        /// </summary>
        /// <param name="url"></param>
        public void OpenManualHtml(String url)
        {
            // Resolves the navigator on demand when the import has not been filled yet.
            if (_nav == null)
            {
                _nav = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
            }

            // The page and URL are set inside the delegate so the view is built on the UI thread.
            Action action = delegate() 
            {
                var nextPage = AppCore.ApplicationService.GetInstanceOf<PELVOVANManualView>();
                nextPage.URL = url;
                // Navigate to this new page:
                _nav.NavigateTo(nextPage, null);
            };

            // Use the main UI Thread dispatcher so that the navigation
            // is processed within the context of the main UI:
            AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
        }

        #endregion
    }
}

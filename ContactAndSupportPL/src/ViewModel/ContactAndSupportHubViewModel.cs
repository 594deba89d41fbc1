/*
 * View model for the contact and support hub, exported for import by the hub page and supplying
 * its localized title and intro text.
 */
using System.ComponentModel.Composition;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using ContactAndSupportAPI;
using MiteVelToolkit.Localization;



namespace ContactAndSupportPL.ViewModel
{
    [Export]	
    public class ContactAndSupportHubViewModel: BaseHubViewModel
    {
        #region "Properties"
        [Import]
        private ILocalizationService _localizationService;

        public string FilterPluginTitle
        {
            get
            {
                // Both getters need the localization import to be set; each read looks the
                // resource up again and calls ToString on it.
                return _localizationService.GetLocalizedResource("ContactAndSupport", "06.H_PageTitle_C").ToString();
            }
        }

        public string FilterPluginDescription
        {
            get
            {
                return _localizationService.GetLocalizedResource("ContactAndSupport", "06.H_IntroText_1").ToString();
            }
        }

        #endregion

        public ContactAndSupportHubViewModel() 
            : base("CONTACT_AND_SUPPORT")
        {

        }
    }
}

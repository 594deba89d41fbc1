using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;

namespace SoftwareHubPL.ViewModel
{
    /// <summary>
    /// The tiles of the software hub: every IHubItem exported for "SOFTWARE_HUB", by priority.
    /// </summary>
    [Export]
    public class SoftwareHubViewModel : BaseHubViewModel
    {
        [Import]
        private ILocalizationService _localizationService;

        public SoftwareHubViewModel()
            : base("SOFTWARE_HUB")
        {
        }

        public string FilterPluginTitle
        {
            get { return _localizationService.GetLocalizedResource<string>(string.Empty, "02.00_MenuItem_6"); }
        }
    }
}

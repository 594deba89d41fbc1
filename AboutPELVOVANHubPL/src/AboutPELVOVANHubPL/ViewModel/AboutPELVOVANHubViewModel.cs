using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using AboutPELVOVANHubPL.Model;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Localization;
using MiteVelToolkit.App;

namespace AboutPELVOVANHubPL.ViewModel
{
    /// <summary>
    /// Hub tiles are added in OnImportsSatisfied, either by the base class or by the filtered and
    /// ordered path below, never both.
    /// </summary>
    [Export]
    public class AboutPELVOVANHubViewModel : BaseHubViewModel
    {
        private ILocalizationService _localizationService;

        public string Title
        {
            get
            {
                return "String not yet defined.";
            }
        }

        public string FilterPluginTitle
        {
            // The text is looked up on every get, so it follows the current localization.
            get { return _localizationService.GetLocalizedResource("AboutPELVOVANHub", "09.H_PageTitle_C").ToString(); }
        }

        public string FilterPluginDescription
        {
            get { return _localizationService.GetLocalizedResource("AboutPELVOVANHub", "09.H_IntroText_1").ToString(); }
        }

        [ImportingConstructor]
        public AboutPELVOVANHubViewModel(ILocalizationService localizationService) : base(Constants.HubName)
        {
            _localizationService = localizationService;
        }

        /// <summary>
        /// This method invoked once all MEF imports have been filled.  We can
        /// start processing at that point.
        /// </summary>
        public override void OnImportsSatisfied()
        {
            IConfigManager configManager = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            // The comparison is exact and case-sensitive, so "True", an empty value or a missing
            // value all take the filtered path.
            string hotTopicsEnabled = configManager.GetConfig(Constants.HotTopicsPluginName, Constants.EnableHotTopics);

            // If we have HotTopics installed, we will use them instead of
            // this plugin whose content is a subset of theirs.
            if (String.Equals(hotTopicsEnabled, "true"))
            {
                // With hot topics on, the base class sets up the tiles and the return skips the
                // filter. The filtered path never calls the base implementation.
                base.OnImportsSatisfied();
                return;
            }

            // Sort this way from an Q&A with PELVOVAN that want System Info second and
            // Support last.
            var sortedItems =
                (from h in _hubItems
                where h.Metadata.HubId == _hubId &&
                 h.Metadata.TitleKey != "09.H_HubAreaTitle_4a"
                orderby h.Metadata.UIPriority
                select h).ToList();
                // The index is the position after filtering and ordering by UIPriority. For
                // example, tiles with priorities 10 and 30 get indexes 0 and 1 once the 4a tile
                // (40) is removed.
                var items = from h in sortedItems
                            select new { index = sortedItems.IndexOf(h), value = h };

                foreach (var item in items)
                {
                    var newItem1 = item; // Solution to access to modified closure: http://stackoverflow.com/questions/3680158/access-to-modified-closure/3690137#3690137.
                    // Uses the per-iteration copy so each queued action adds its own index and
                    // item.
                    Action action = () => AddHubItem(newItem1.index, newItem1.value);
                    // This should be dispatched as DataBind.  I could see this being done with the LOW dispatcher except for the fact
                    // that this is very cheap to instantiate in the UI and several folks in the same priority can
                    // starve it.
                    AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
                }
        }
    }
}

/*
 * Builds one category's list of troubleshooter topics when the view model is constructed. The
 * constructor asks ISolve for the entities whose Category matches the given name. It wraps each
 * entity in a TopicActionItem obtained from the application service and points it at the shared
 * TroubleshootersBaseViewModel. It also reads the page title and description once by resource key.
 * Subclasses only fix the category and the key pair, and the two extra collections come straight
 * from the shared view model, so every list page shows the same instances.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using SolveAPI;
using SolveAPI.Entities;

namespace SolvePL.ViewModel
{
    /// <summary>
    /// The troubleshooters of one category, each a topic that runs it; the page's title and
    /// description come from the "Solve" resources.
    /// </summary>
    public abstract class TroubleshooterListViewModel : BaseViewModel
    {
        private readonly ObservableCollection<TopicActionItem> _collection = new ObservableCollection<TopicActionItem>();
        private readonly TroubleshootersBaseViewModel _troubleshootersBaseViewModel;

        protected TroubleshooterListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel,
            string category, string titleKey, string descriptionKey)
        {
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;
            // Both strings come from the "Solve" resources; for example, NetworkListViewModel
            // passes 07.00_Section_1 for the title and 07.00_Tooltip_1t for the description.
            FilterPluginTitle = localizationService.GetLocalizedResource("Solve", titleKey);
            FilterPluginDescription = localizationService.GetLocalizedResource("Solve", descriptionKey);
            // The entities are read once, here. GetEntitiesForCategory matches the Category
            // attribute text exactly, so a misspelled category, a missing list or a missing
            // msdt.exe leaves the collection empty rather than failing.
            foreach (var entity in solve.GetEntitiesForCategory(new TroubleshooterCategory(category)))
            {
                // Each topic is resolved from the application service rather than constructed,
                // then given its entity and the shared view model before it is added.
                var topic = MiteVelToolkit.App.AppCore.AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                topic.TroubleshooterEntity = entity;
                topic.ViewModel = troubleshootersBaseViewModel;
                _collection.Add(topic);
            }
        }

        public ObservableCollection<TopicActionItem> Collection
        {
            get { return _collection; }
        }

        /// <summary>
        /// Forwards to the shared view model, so anything added there appears on every list page at
        /// once.
        /// </summary>
        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get { return _troubleshootersBaseViewModel.DTDCollection; }
        }

        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get { return _troubleshootersBaseViewModel.ExternalSupportCollection; }
        }

        public string FilterPluginTitle { get; private set; }

        public string FilterPluginDescription { get; private set; }
    }

    [Export]
    public class ProgramListViewModel : TroubleshooterListViewModel
    {
        [ImportingConstructor]
        public ProgramListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
            : base(solve, localizationService, troubleshootersBaseViewModel, "Applications", "07.00_Section_2", "07.00_Tooltip_2t")
        {
        }
    }

    [Export]
    public class NetworkListViewModel : TroubleshooterListViewModel
    {
        [ImportingConstructor]
        public NetworkListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
            : base(solve, localizationService, troubleshootersBaseViewModel, "Network", "07.00_Section_1", "07.00_Tooltip_1t")
        {
        }
    }

    [Export]
    public class ExternalDeviceListViewModel : TroubleshooterListViewModel
    {
        [ImportingConstructor]
        public ExternalDeviceListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
            : base(solve, localizationService, troubleshootersBaseViewModel, "Input", "07.00_Section_3", "07.00_Tooltip_3t")
        {
        }
    }
}

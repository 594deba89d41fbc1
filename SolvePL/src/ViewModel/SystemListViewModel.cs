/*
 * Lists the troubleshooters of the System category for the system view. Construction stores the
 * injected ISolve, localization service and troubleshooters view model, and sets the localized
 * title and description. It then fills Collection with one TopicActionItem per entity that ISolve
 * returns for the category. DTDCollection and ExternalSupportCollection come from the
 * troubleshooters view model on every read rather than being kept here.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using SolveAPI;
using SolveAPI.Entities;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;

namespace SolvePL.ViewModel
{
    /// <summary>
    /// SystemListViewModel represents the UI logic and state information of the System view within the Solve plugin.
    /// </summary>
    [Export]
    public class SystemListViewModel : BaseViewModel
    {
        #region Backing Fields

        /// <summary>
        /// The same instance lives for the whole view model; only its contents change, which lets
        /// bound lists follow additions and removals.
        /// </summary>
        private readonly ObservableCollection<TopicActionItem> _collection = new ObservableCollection<TopicActionItem>();
        private string _title;
        private string _description;
        [Import]
        private ILocalizationService _localizationService;
        [Import(typeof (ISolve))]
        private ISolve _solve;
        [Import]
        private TroubleshootersBaseViewModel _troubleshootersBaseViewModel;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public SystemListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            _solve = solve;
            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;
            // Assigned via the properties so bindings are notified; the filter title and
            // description properties return these same strings.
            Title = _localizationService.GetLocalizedResource("Solve", "07.00_Section_4");
            Description = _localizationService.GetLocalizedResource("Solve", "07.00_Tooltip_4t");
            // Must follow the field assignments above, since building the list uses both the
            // ISolve and the troubleshooters view model.
            SetTroubleshooterCollection("System");
        }

        #endregion

        public ObservableCollection<TopicActionItem> Collection
        {
            get { return _collection; }
        }

        /// <summary>
        /// Not stored in this class: each get returns whatever the troubleshooters view model
        /// currently holds.
        /// </summary>
        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get { return _troubleshootersBaseViewModel.DTDCollection; }
        }

        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get { return _troubleshootersBaseViewModel.ExternalSupportCollection; }
        }

        public string FilterPluginTitle
        {
            get { return Title; }
        }

        public string FilterPluginDescription
        {
            get { return Description; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// The list is cleared before it is filled, so calling this again yields only the current
        /// entities, and no entities yields an empty list. Each wrapper comes from the application
        /// service, because its constructor takes ISolve. It gets its entity plus the view model
        /// that receives its parameter and completion callbacks.
        /// </summary>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            _collection.Clear();
            var entities = _solve.GetEntitiesForCategory(
                new TroubleshooterCategory(troubleshooterCategoryName));
            foreach (var value in entities)
            {
                var t = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                t.TroubleshooterEntity = value;
                t.ViewModel = _troubleshootersBaseViewModel;

                _collection.Add(t);
            }
        }
    }
}

using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Metrics;
using SolveAPI;
using SolveAPI.Entities;

namespace SolvePL.ViewModel
{
    /// <summary>
    /// What the troubleshooter lists share: the parameter of the last topic run, and the runs'
    /// completion. A run from the second command hides the list while it runs; its completion
    /// shows it again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TroubleshootersBaseViewModel : BaseViewModel
    {
        private readonly ObservableCollection<TopicActionItem> _dtdCollection = new ObservableCollection<TopicActionItem>();
        private readonly ObservableCollection<TopicActionItem> _externalSupportCollection = new ObservableCollection<TopicActionItem>();

        public string Param { get; set; }

        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get { return _dtdCollection; }
        }

        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get { return _externalSupportCollection; }
        }

        public void OnCompleted(TroubleshooterEntity entity)
        {
            MetricsController.LogItem("Troubleshooter", entity.Name, "Completed");
        }

        public void OnCompleted2(TroubleshooterEntity entity)
        {
            OnCompleted(entity);
            CrossModuleCommunication<UIEvent>.Publish(new UIEvent { EventTarget = "show" });
        }
    }
}

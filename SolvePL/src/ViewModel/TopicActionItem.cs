/*
 * Wraps one troubleshooter entity for display and exposes two commands that run it through ISolve.
 * The bound text properties read straight from TroubleshooterEntity, so the entity, and the
 * ViewModel field, must be set before binding or execution. ExecuteTopic records its parameter on
 * ViewModel and starts the troubleshooter. ExecuteTopic2 later reads that recorded value to decide
 * which UI event to publish and which completion callback to pass.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using SolveAPI;
using SolveAPI.Entities;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;


namespace SolvePL.ViewModel
{
    /// <summary>
    /// TopicActionItem represents the UI logic of the troubleshooters.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class TopicActionItem
    {
        #region Backing Fields

        [Import(typeof(ISolve))]
        private ISolve _solve;

        #endregion

        #region Data Binding Properties

        public ICommand ExecuteTopic { get; set; }
        public ICommand ExecuteTopic2 { get; set; }
        public TroubleshooterEntity TroubleshooterEntity { get; set; }

        public string Topic
        {
            get { return TroubleshooterEntity.Name; }
        }

        public string Description
        {
            get { return TroubleshooterEntity.Description; }
        }

        public string Action
        {
            get { return TroubleshooterEntity.Action; }
        }

        public bool ElevationRequired
        {
            get { return TroubleshooterEntity.RequiresElevation; }
        }

        #endregion

        /// <summary>
        /// Public field set by the list view models after creation. It holds the Param value and
        /// the OnCompleted callbacks that both commands use.
        /// </summary>
        public TroubleshootersBaseViewModel ViewModel;

        #region Constructor

        [ImportingConstructor]
        public TopicActionItem(ISolve solve)
        {

            ExecuteTopic =
                   new DelegateCommand<string>(ExecuteTopicCommand, LockType.Locked);

            ExecuteTopic2 =
                    new DelegateCommand<string>(ExecuteTopicCommand2, LockType.Unlocked);

            _solve = solve;
           
        }

        #endregion

        /// <summary>
        /// Stores param on ViewModel before anything else, because ExecuteTopicCommand2 branches on
        /// that stored value rather than on its own argument. It also clears the post list before
        /// each run.
        /// </summary>
        private void ExecuteTopicCommand(string param)
        {
            ViewModel.Param = param;
            _solve.ClearPostList();                  
            _solve.ExecuteTroubleshooterAsync(TroubleshooterEntity, ViewModel.OnCompleted, false);
        }

        /// <summary>
        /// An empty argument does nothing, and the argument must be non-null because Equals is
        /// called on it. ViewModel.Param must already be set, normally by ExecuteTopic. For
        /// example, a stored value starting with web or NoList publishes NotListed_Close and runs
        /// with no completion callback. Any other stored value publishes hide and runs with
        /// OnCompleted2 and true.
        /// </summary>
        private void ExecuteTopicCommand2(string param)
        {
            if (!param.Equals(""))
            {
                if (ViewModel.Param.StartsWith("web") || ViewModel.Param.StartsWith("NoList"))
                {
                    CrossModuleCommunication<UIEvent>.Publish(new UIEvent { EventTarget = "NotListed_Close" });
                    _solve.ExecuteTroubleshooterAsync(TroubleshooterEntity, null, false);     
                    return;
                }
                else
                {
                    CrossModuleCommunication<UIEvent>.Publish(new UIEvent { EventTarget = "hide" });
                    _solve.ExecuteTroubleshooterAsync(TroubleshooterEntity, ViewModel.OnCompleted2, true);
                }                
            }
        }

        
    }
}

/*
 * Wraps one solution knowledge item for the UI, together with its fix actions, view flags, display
 * texts and four feedback commands. Each feedback command publishes a command-line-parameters
 * message through the toolkit's cross-module channel, carrying one Feedback value name. It then
 * clears SelectedSolution so the view deselects the item. Setters raise change notifications by
 * name without comparing values, so assigning the same value still notifies. DisplayFeedback
 * starts true, the other flags start false, and references start null.
 */
using System.Collections.Generic;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.StateManager;
using System.Windows.Input;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Helpers;

namespace TerraPL.Model
{
    public class SolutionKnowledgeDecorator : BaseViewModel
    {
        #region Field
        /// <summary>
        /// Replaced as a whole through Actions. Items added to or removed from the list in place
        /// raise no notification; only assigning a new list does.
        /// </summary>
        private List<FixActionKnowledge> _actions;
        /// <summary>
        /// All four command fields are readonly and set in the constructor, so each decorator keeps
        /// the same command objects for its whole lifetime.
        /// </summary>
        readonly private ICommand _feedbackUnknowCommand;
        readonly private ICommand _feedbackYesCommand;
        readonly private ICommand _feedbackNoCommand;
        readonly private ICommand _feedbackIDontknowCommand;
        private SolutionKnowledge _knowledge;
        //UI Tag
        private bool _selectedSolution;
        /// <summary>
        /// Tracked apart from the selection flag; the feedback handlers reset only
        /// SelectedSolution, never this one.
        /// </summary>
        private bool _clickedSolution;
        /// <summary>
        /// This and the process text are only stored and announced here; nothing in this class
        /// writes them.
        /// </summary>
        private string _feedbackText;
        private string _processText;
        #endregion

        #region Commands

        public ICommand FeedbackUnknowCommand
        {
            get { return _feedbackUnknowCommand; }
        }
        private void FeedbackUnknow()
        {
            // The message's only parameter is the enum member's name. For example, Feedback.Unknow
            // becomes a one-element array holding "Unknow".
            MiteVelToolkit.PubSub.CommandLineParametersXME commandLineParameterXme = new MiteVelToolkit.PubSub.CommandLineParametersXME()
            {
                CommandLineParameters = new string[] { Feedback.Unknow.ToString() }
            };
            // The selection is cleared only after Publish returns, so if Publish throws, the item
            // stays selected.
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Publish(commandLineParameterXme);
            SelectedSolution = false;
        }

        public ICommand FeedbackYesCommand
        {
            get { return _feedbackYesCommand; }
        }
        private void FeedbackYes()
        {
            // Same message shape as the other handlers; only the Feedback member differs.
            MiteVelToolkit.PubSub.CommandLineParametersXME commandLineParameterXme = new MiteVelToolkit.PubSub.CommandLineParametersXME()
            {
                CommandLineParameters = new string[] { Feedback.Yes.ToString() }
            };
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Publish(commandLineParameterXme);
            SelectedSolution = false;
        }

        public ICommand FeedbackNoCommand
        {
            get { return _feedbackNoCommand; }
        }
        private void FeedbackNo()
        {
            MiteVelToolkit.PubSub.CommandLineParametersXME commandLineParameterXme = new MiteVelToolkit.PubSub.CommandLineParametersXME()
            {
                CommandLineParameters = new string[] { Feedback.No.ToString() }
            };
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Publish(commandLineParameterXme);
            // Clearing the flag through the property, not the field, raises the notification that
            // deselects the item in the view.
            SelectedSolution = false;

        }

        public ICommand FeedbackIDontknowCommand
        {
            get { return _feedbackIDontknowCommand; }
        }
        private void FeedbackIDontknow()
        {
            MiteVelToolkit.PubSub.CommandLineParametersXME commandLineParameterXme = new MiteVelToolkit.PubSub.CommandLineParametersXME()
            {
                CommandLineParameters = new string[] { Feedback.IDontKnow.ToString() }
            };

            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Publish(commandLineParameterXme);
            SelectedSolution = false;
        }
        #endregion

        #region Constructors

        public SolutionKnowledgeDecorator()
        {
            // Each command is wired to its own handler, so swapping two of these lines would make
            // a button send the wrong Feedback value.
            _feedbackUnknowCommand = new DelegateCommand(this.FeedbackUnknow, LockType.None);
            _feedbackYesCommand = new DelegateCommand(this.FeedbackYes, LockType.None);
            _feedbackNoCommand = new DelegateCommand(this.FeedbackNo, LockType.None);
            _feedbackIDontknowCommand = new DelegateCommand(this.FeedbackIDontknow, LockType.None);
        }
        #endregion

        #region Properties

        public SolutionKnowledge Knowledge
        {
            get
            {
                return _knowledge;
            }
            set
            {
                _knowledge = value;
                OnPropertyChanged("Knowledge");
            }
        }

        public List<FixActionKnowledge> Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
                OnPropertyChanged("Actions");
            }
        }

        /// <summary>
        /// Every feedback handler sets this to false after publishing its message.
        /// </summary>
        public bool SelectedSolution
        {
            get
            {
                return _selectedSolution;
            }
            set{
                _selectedSolution = value;
                OnPropertyChanged("SelectedSolution");
            }
        }

        public bool ClickedSolution
        {
            get
            {
                return _clickedSolution;
            }
            set
            {
                _clickedSolution = value;
                OnPropertyChanged("ClickedSolution");
            }
        }

        public string FeedbackText
        {
            get
            {
                return _feedbackText;
            }
            set
            {
                _feedbackText = value;
                OnPropertyChanged("FeedbackText");
            }
        }

        public string ProcessText
        {
            get
            {
                return _processText;
            }
            set
            {
                _processText = value;
                OnPropertyChanged("ProcessText");
            }
        }
        /// <summary>
        /// Starts true, so feedback controls show until something sets this to false.
        /// </summary>
        private bool _displayFeedback = true;
        public bool DisplayFeedback
        {
            get
            {
                return _displayFeedback;
            }
            set
            {
                _displayFeedback = value;
                OnPropertyChanged("DisplayFeedback");
            }
        }
        #endregion
    }
}

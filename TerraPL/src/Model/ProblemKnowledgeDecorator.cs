/*
 * Wraps one problem knowledge item for the UI. It adds selection and highlight flags and a command
 * that dismisses the item. Each setter raises a change notification by name so bound views
 * refresh. The command passes the wrapped item's Id to a shared dismissal helper.
 */
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.StateManager;
using System.Windows.Input;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Helpers;

namespace TerraPL.Model
{
    public class ProblemKnowledgeDecorator : BaseViewModel
    {
        #region Field
        private ProblemKnowledge _knowledge;
        private bool _selected;
        readonly private ICommand _dismissProblemCommand;
        private bool _isHightLight;
        #endregion

        #region Constructor
        public ProblemKnowledgeDecorator()
        {
            // Built once here and never replaced, so any binding to DismissProblemCommand keeps
            // the same command object.
            _dismissProblemCommand = new DelegateCommand(this.DismissProblem, LockType.None);
        }
        #endregion

        #region Command
        private void DismissProblem()
        {
            // Needs Knowledge to be assigned first; with no item set, reading Id here dereferences
            // null.
            KnowledgeDismissalHelper.DismissEntity(this.Knowledge.Id);
        }

        public ICommand DismissProblemCommand
        {
            get
            {
                return _dismissProblemCommand;
            }
        }
        #endregion

        #region Properties

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                // The name passed must match the property name exactly, or bound views will not
                // refresh.
                OnPropertyChanged("Selected");
            }
        }

        public bool IsHightLight {
            get { return _isHightLight; }
            set { 
                _isHightLight = value;
                OnPropertyChanged("IsHightLight");
            }
        }
        public ProblemKnowledge Knowledge
        {
            get
            {
                return _knowledge;
            }
            set
            {
                _knowledge = value;
                // The setter does not compare the old and new values, so assigning the same item
                // still raises a notification.
                OnPropertyChanged("Knowledge");
            }
        }
        #endregion
    }
}

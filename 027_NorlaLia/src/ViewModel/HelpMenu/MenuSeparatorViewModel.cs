/*
 * Help menu entry exported with a "-" title and shared creation; it has the same members as the
 * clickable help item but carries no command, so choosing it triggers nothing.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using MiteVelToolkit.HelpMenu;

namespace NorlaLia.ViewModel.HelpMenu
{
    [HelpMenuExport("", "-", 70, false)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MenuSeparatorViewModel : IHelpMenuItem
    {
        #region Constructors and Destructor

        public MenuSeparatorViewModel()
        {
            // A null command leaves the entry with no action; IsEnabled and Initialize behave as
            // in the clickable help item.
            this.HelpItemCommand = null;
        }

        #endregion Constructors and Destructor

        #region Public Properties

        public ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        public MenuItem MenuItem { get; set; }

        public Separator Separator { get; set; }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        public void Initialize()
        {
            this.IsInitialized = true;
        }

        #endregion Public Methods and Operators
    }
}

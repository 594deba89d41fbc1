/*
 * Help menu entry exported to MEF with HelpMenuExport metadata and shared creation, so the
 * container hands out one instance; choosing it runs HelpItemCommand, which opens help topic 0
 * through the ILaunchHelp service.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.HelpMenu;
using MiteVelToolkit.ShowHelp;
using MiteVelToolkit.StateManager;
using NorlaLia.Properties;

namespace NorlaLia.ViewModel.HelpMenu
{
    [HelpMenuExport("", "01.3.1_MenuOption_2", 10, false)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HelpDisplayViewModel : IHelpMenuItem
    {
        #region Constructors and Destructor

        public HelpDisplayViewModel()
        {
            this.HelpItemCommand = new DelegateCommand(this.DisplayHelp, LockType.None);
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

        /// <summary>
        /// Only marks the item as initialized; IsEnabled is fixed at true, so the entry is always
        /// clickable.
        /// </summary>
        public void Initialize()
        {
            this.IsInitialized = true;
        }

        #endregion Public Methods and Operators

        #region Methods

        private void DisplayHelp()
        {
            // The launcher is looked up from AppCore on every click rather than imported, and
            // index 0 is passed with no file path.
            ILaunchHelp helpLauncher = AppCore.ApplicationService.GetInstanceOf<ILaunchHelp>();
            helpLauncher.ShowHelp(0);
        }

        #endregion Methods
    }
}

/*
 * Supplies a help-menu entry whose command builds an EulaViewModel for the about-type EULA and
 * calls VerifyEula on it.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows.Controls;

using MiteVelToolkit;
using MiteVelToolkit.HelpMenu;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.APIs;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Eula;

namespace NorlaLia.ViewModel.HelpMenu
{
    /// <summary>
    /// MEF shares one instance of this part per container, so IsInitialized and the menu properties
    /// persist across lookups.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport("", "01.3.1_MenuOption_7", 80, false)]
    public class EulaDisplayViewModel : IHelpMenuItem
    {
        // CONSTRUCTOR
        public EulaDisplayViewModel()
        {
            // Each time the command executes it calls DisplayEula, which builds a new
            // EulaViewModel, so nothing is kept between displays.
            HelpItemCommand = new DelegateCommand(DisplayEula, LockType.Open);
        }

        // *** IHelpMenuItem Members ***
        public ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        public MenuItem MenuItem { get; set; }
        
        public Separator Separator { get; set; }

        public bool LeadingSeparator { get; set; }

        /// <summary>
        /// Always true, so this property never disables the entry.
        /// </summary>
        public bool IsEnabled { get { return true; } }
        
        public void Initialize()
        {   
            IsInitialized = true;
        }
        
        // Main Method, executes requested action
        private void DisplayEula()
        {
            EulaViewModel eulaView = new EulaViewModel(EulaType.AboutEula,true);
            eulaView.VerifyEula(false);
        }        
    }    
}

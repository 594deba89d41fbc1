/*
 * Help-menu entry exported through MEF as a shared singleton. Its command opens the About dialog,
 * using the system information service that MEF passes to the constructor. The shell reads
 * HelpItemCommand, IsEnabled and the menu properties, and IsInitialized turns true only after
 * Initialize runs.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiteVelToolkit.HelpMenu;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.App;
using MiteVelToolkit.APIs;
using MiteVelToolkit.Plugins;


namespace AboutPELVOVANHubPL
{
    [HelpMenuExportAttribute("", "01.3.1_MenuOption_8", 90, false)]
    [PartCreationPolicy(CreationPolicy.Shared)] // Ensure the part is exported as a singleton part for the plugins catalog.
    public class VersionInfoHelpMenu : IHelpMenuItem
    {
        ISystemInfomation _si;

        /// <summary>
        /// MEF calls this constructor with the ISystemInfomation export, so the dialog can be built
        /// later without another lookup.
        /// </summary>
        [ImportingConstructor]
        public VersionInfoHelpMenu(ISystemInfomation si)
        {
            _si = si;

            // Each click builds a new modal AboutPELVOVAN dialog, owned by the main window.
            HelpItemCommand = new DelegateCommand(NavigateToPage);
        }

        public ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Returns true whatever the value of IsInitialized.
        /// </summary>
        public bool IsEnabled
        {
            get { return true; }
        }

        public MenuItem MenuItem { get; set; }

        public Separator Separator { get; set; }

        public void Initialize()
        {
            IsInitialized = true;
        }

        void NavigateToPage()
        {
            AboutPELVOVANHubPL.View.AboutPELVOVAN diag = new AboutPELVOVANHubPL.View.AboutPELVOVAN(_si);
            diag.Owner = Application.Current.MainWindow;
            diag.ShowDialog();
        }
    }
}

/*
 * Adds a help menu entry that opens the manual. The constructor decides once whether a command
 * exists: if the view model has no manual contact at that moment, HelpItemCommand stays null.
 * IsEnabled is worked out again on every read and also requires the manual contact's ImagePath to
 * exist on disk. Invoking the command hands off to the view model's LaunchManual.
 */
namespace ContactAndSupportPL.ViewModel.HelpMenu
{
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.HelpMenu;
    using MiteVelToolkit.StateManager;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport("ContactAndSupport", "01.3.1_MenuOption_3", 20,true)]
    public class PelvovanManualViewModel : IHelpMenuItem
    {
        private ContactAndSupportViewModel _viewModel;
        private ICommand helpItemCommand;
        private bool isInitialized;
        private MenuItem menuItem;
        private Separator separator;

        [ImportingConstructor]
        public PelvovanManualViewModel(ContactAndSupportViewModel viewModel)
        {
            this._viewModel = viewModel;
            // This is checked only here, so a manual contact that appears after construction never
            // gets a command.
            this.HelpItemCommand = this._viewModel.MyPELVOVANManualContact != null ? new DelegateCommand(this.LaunchManual, LockType.None) : null;
        }

        public ICommand HelpItemCommand
        {
            get
            {
                return this.helpItemCommand;
            }

            set
            {
                this.helpItemCommand = value;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return this.isInitialized;
            }

            private set
            {
                this.isInitialized = value;
            }
        }

        /// <summary>
        /// Assigned from outside the class, which only stores the menu item and the separator
        /// below.
        /// </summary>
        public MenuItem MenuItem
        {
            get
            {
                return this.menuItem;
            }

            set
            {
                this.menuItem = value;
            }
        }

        public Separator Separator
        {
            get
            {
                return this.separator;
            }

            set
            {
                this.separator = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                // Checks the file system on every read. If the file at ImagePath is missing, the
                // entry is disabled even though the command exists.
                if (this._viewModel.MyPELVOVANManualContact != null && System.IO.File.Exists(this._viewModel.MyPELVOVANManualContact.ImagePath))
                {
                    return true;
                }
                return false;
            }
        }

        public void Initialize()
        {
            // Only flips the flag, with no other setup.
            this.IsInitialized = true;
        }

        private void LaunchManual()
        {
            this._viewModel.LaunchManual();                   
        }
    }
}

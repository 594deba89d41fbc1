using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Threading;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.HelpMenu;
using ContactAndSupportAPI;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;

namespace ContactAndSupportPL.ViewModel.HelpMenu
{
    /// <summary>
    /// Position 40 places this first among the link entries, below the separator.
    /// </summary>
    [HelpMenuExport("ContactAndSupport", "01.3.1_MenuOption_4", 40, false)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OnlineTroubleshootingHelpViewModel : IHelpMenuItem
    {
        [Import]
        private IContactAndSupportPelvovanUpdateLinks _vuLinks;
        #region Constructor

        public OnlineTroubleshootingHelpViewModel()
        {
            this.HelpItemCommand = new DelegateCommand(NavigateToPage);
        }

        #endregion

        #region Properties

        public System.Windows.Input.ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        public MenuItem MenuItem { get; set; }

        public Separator Separator { get; set; }

        /// <summary>
        /// Each read starts a background check and reports false, so the item stays hidden until
        /// the link is known.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Get the status
                Task.Factory.StartNew(GetMenuItemState);
                return false; // Hidden by default
                // We need to have this to prevent the menu showing before we can get the status
            }
        }

        private void GetMenuItemState()
        {
            // Shown only when a troubleshooting URL exists.
            bool enable = !string.IsNullOrEmpty(this._vuLinks.TroubleshootingURL);

            System.Action action = delegate()
            {
                // MenuItem must be assigned before this runs.
                MenuItem.Visibility = enable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            };

            // Set the Enabled/Disabled state on the UI thread
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Visibility is refreshed again once all plug-ins report loaded.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            // hook up to the plugin notification event.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded, DispatchThread.Publisher);
        }

        // Event handler for loaded plugins
        private void SignalPluginsLoaded(PluginLoadXME obj)
        {
            // Check if all the plugins are loaded.
            if (obj.EventTarget == "ModuleInitializer" && !obj.InitializedEvent && obj.LoadEvent)
            {
                // Lets do this in a background thread:
                Thread menuItemStatusThread = new Thread(GetMenuItemState) { IsBackground = true, Name = "Get VU MetnuItem", Priority = ThreadPriority.Normal };
                menuItemStatusThread.Start();
            }
        }
        #endregion

        #region Command
        void NavigateToPage()
        {
            this._vuLinks.LaunchTroubleshootingWebsite();
        }
        #endregion
    }
}

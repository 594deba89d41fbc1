/*
 * Controls the visibility of a help-menu separator that has no command of its own. It is exported
 * as one shared instance with sort index 30 and a "-" label. Initialize subscribes to plugin-load
 * events. When the module initializer reports that loading is complete, a background thread checks
 * the three support links. It then shows the separator on the UI thread if any link is set, and
 * collapses it otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.HelpMenu;
using ContactAndSupportAPI;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;

namespace ContactAndSupportPL.ViewModel.HelpMenu
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport("", "-", 30, false)]
    public class MenuSeparatorViewModel : IHelpMenuItem
    {
        [Import]
        private IContactAndSupportPelvovanUpdateLinks _vuLinks;

        #region Constructor
        public MenuSeparatorViewModel()
        {
            // A null command means that choosing the separator does nothing.
            this.HelpItemCommand = null;
        }

        #endregion

        #region Properties

        public System.Windows.Input.ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        public bool IsEnabled
        {
            get
            {
                // Always enabled; whether it is shown is decided later by GetMenuItemState.
                return true;
            }
        }

        public bool LeadingSeparator { get; set; }

        public MenuItem MenuItem { get; set; }

        public Separator Separator { get; set; }

        private void GetMenuItemState()
        {
            // For example, if only a support-website URL is set, the separator still shows; if all
            // three are null or empty, it collapses.
            bool enable = !string.IsNullOrEmpty(this._vuLinks.SupportByProductURL) ||
                        !string.IsNullOrEmpty(this._vuLinks.SupportWebsiteURL) ||
                        !string.IsNullOrEmpty(this._vuLinks.TroubleshootingURL);

            // WPF elements can only be changed on their UI thread, so the change goes through the
            // UI dispatcher.
            System.Action action = delegate()
            {
                Separator.Visibility = enable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            };

            // Set the Enabled/Disabled state on the UI thread
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
        }
        #endregion

        #region Methods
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
                // It is a background thread, so it does not keep the process alive at exit.
                menuItemStatusThread.Start();
            }
        }
        #endregion
    }
}

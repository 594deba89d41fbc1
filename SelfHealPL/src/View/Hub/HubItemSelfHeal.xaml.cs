/*
 * A hub tile, exported into the software hub, that serves as its own visual. On click it logs a
 * metric and then launches self-heal through the imported ISelfHeal service, looking that service
 * up from the application service if the import left it null. It also offers a helper that builds
 * a task dialog from a button bit mask on the UI dispatcher and shows it with the given window as
 * owner, or the main window if none is given.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.App;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using SelfHealAPI;
using MiteVelToolkit.Localization;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Interop;

namespace SelfHealPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemSelfHeal.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport(Constant.HubName, "07.00_QuickLink_7e", "07.00_Tooltip_7e1", "SelfHealPL", 50)]
    public partial class HubItemSelfHeal : UserControl, IHubItem
    {
        /// <summary>
        /// Optional, recomposable import, so it can stay null when no export exists;
        /// NavigateToUpdateView covers that case.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ISelfHeal _selfHeal;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;

        public HubItemSelfHeal()
        {
            InitializeComponent();

            // Binds the XAML to this control's own members.
            DataContext = this;
        }

        #region IHubItem

        public UIElement GetHubItemVisual()
        {
            // The control itself is the tile shown in the hub.
            return this;
        }

        public void NavigateToContent()
        {
            //log the click
            MetricsController.LogItem("ManageSoftware", "Self heal", "Click", null, new string[0]);

            this.NavigateToUpdateView();
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin { get; private set; }

        private void NavigateToUpdateView()
        {
            if (_selfHeal == null)
            {
                // Fallback lookup; the result is stored, so later clicks reuse it.
                _selfHeal = AppCore.ApplicationService.GetInstanceOf<ISelfHeal>();
            }
            this._selfHeal.LaunchSelfHeal(null);
        }

        #endregion

        #region Event

        public void Initialize()
        {
        }

        public event EventHandler<MiteVelToolkit.Plugins.HubItemTextEventArgs> TextChange;

        #endregion

        #region TaskDialog

        public TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
            TaskDialog taskDialog = new TaskDialog();
            // WPF windows can be touched only from their UI thread, so this setup is run through
            // the UI dispatcher.
            Action setupDialog = delegate()
            {
                TaskDialogStandardButtons buttons = TaskDialogStandardButtons.None;
                // Each bit adds one button: 1 Ok, 2 Yes, 4 No, 8 Cancel, 16 Retry, 32 Close. For
                // example, 10 (2|8) gives Yes and Cancel, and 0 gives no standard buttons.
                if ((buttonSet & 1) == 1)
                {
                    buttons |= TaskDialogStandardButtons.Ok;
                }
                if ((buttonSet & 8) == 8)
                {
                    buttons |= TaskDialogStandardButtons.Cancel;
                }
                if ((buttonSet & 2) == 2)
                {
                    buttons |= TaskDialogStandardButtons.Yes;
                }
                if ((buttonSet & 4) == 4)
                {
                    buttons |= TaskDialogStandardButtons.No;
                }
                if ((buttonSet & 32) == 32)
                {
                    buttons |= TaskDialogStandardButtons.Close;
                }
                if ((buttonSet & 16) == 16)
                {
                    buttons |= TaskDialogStandardButtons.Retry;
                }
                // With no parentWindow, the application's main window owns the dialog and centres
                // it.
                taskDialog.OwnerWindowHandle = new WindowInteropHelper((parentWindow ?? Application.Current.MainWindow)).Handle;
                taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
                taskDialog.Icon = icon;
                taskDialog.StandardButtons = buttons;
                taskDialog.InstructionText = instruction;
                taskDialog.Caption = caption;
                taskDialog.Text = content;
            };
            // Invoke is synchronous, so every property is set before Show runs.
            AppCore.UIDispatcher.Invoke(setupDialog, DispatcherPriority.DataBind, new object[0]);
            // Returns the result for the button the user closed the dialog with.
            return taskDialog.Show();
        }

        #endregion

    }
}

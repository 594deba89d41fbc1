/*
 * Hub tile that opens the learn view plugin after first asking another module whether the database
 * is being updated. NavigateToContent logs the click and sends a QueryDataBaseStatusXME query.
 * When the first reply is true, it shows an information dialog instead of navigating; otherwise it
 * calls NavigateToView on the lazily imported plugin. ShowTaskDialog builds that dialog on the UI
 * dispatcher from a bit mask of buttons and owns it to the main window.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.BaseClasses;
using Microsoft.WindowsAPICodePack.Dialogs;



namespace LearnPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemLearn.xaml
    /// </summary>
    [HubItemExport("SOFTWARE_HUB", "10.H_HubAreaTitle_2a", "10.H_HubAreaText_2b", "LearnView", 10)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemLearn : UserControl, IHubItem
    {
        /// <summary>
        /// Lazy import of the part exported as CoverFlowView; the plugin is not created until Value
        /// is first read during navigation.
        /// </summary>
        [Import("CoverFlowView")]
        private Lazy<IPlugin, IPluginMetadata> _learnView;

        [Import]
        private ILocalizationService _localizationService;

        public HubItemLearn()
        {
            InitializeComponent();
            // Binds the XAML to the control's own members.
            DataContext = this;
        }

        public UIElement GetHubItemVisual()
        {
            return this;
        }

        public void NavigateToContent()
        {
            MetricsController.LogItem("ManageSoftware", "Learn", "Click");

            // The callback sets this when the database reply is true. It is read straight after
            // Ask returns, so it only stops navigation if the callback has already run by then.
            var bHasUpdateDatabase = false;

            Action<CrossModuleCallbackData[]> BDSUpdateCallback = replyDatabase =>
            {
                // A null or empty reply counts as no update, so navigation goes ahead.
                if (replyDatabase != null && replyDatabase.Length > 0)
                    if ((bool)replyDatabase[0].PluginReply)
                    {

                        // Each text falls back to a bracketed key when the lookup returns null.
                        var titleText =
                            _localizationService.GetLocalizedResource(String.Empty, "11.02_Message_1") ??
                            String.Format("[{0}]", "11.09_Message_1");
                        var captionText = _localizationService.GetLocalizedResource(String.Empty, "02.00_Logo_A") ??
                            String.Format("[{0}]", "02.00_Logo_A");
                        // This is bit 1 in ShowTaskDialog's mask, so the dialog shows only an OK
                        // button.
                        const int okButton = 0x0001;

                        ShowTaskDialog(captionText.ToString(), titleText.ToString(), String.Empty, okButton, TaskDialogStandardIcon.Information);

                        bHasUpdateDatabase = true;
                    }
            };

            var evt = new QueryDataBaseStatusXME { EventTarget = "CheckingDatabaseStatus" };

            CrossModuleCommunication<QueryDataBaseStatusXME>.Ask(evt, BDSUpdateCallback);
            if (!bHasUpdateDatabase)
            {
                _learnView.Value.NavigateToView();
            }
        }

        private TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet,
            TaskDialogStandardIcon icon)
        {
            var taskDialog = new TaskDialog();

            // Bits map as 1 OK, 2 Yes, 4 No, 8 Cancel, 16 Retry and 32 Close, and they combine. A
            // mask of 9 gives OK and Cancel, and 0 gives no standard buttons.
            Action create = () =>
            {
                var stdButtons = TaskDialogStandardButtons.None;
                if ((buttonSet & 1) == 1)
                {
                    stdButtons = stdButtons | TaskDialogStandardButtons.Ok;
                }
                if ((buttonSet & 8) == 8)
                {
                    stdButtons = stdButtons | TaskDialogStandardButtons.Cancel;
                }
                if ((buttonSet & 2) == 2)
                {
                    stdButtons = stdButtons | TaskDialogStandardButtons.Yes;
                }
                if ((buttonSet & 4) == 4)
                {
                    stdButtons = stdButtons | TaskDialogStandardButtons.No;
                }
                if ((buttonSet & 32) == 32)
                {
                    stdButtons = stdButtons | TaskDialogStandardButtons.Close;
                }
                if ((buttonSet & 16) == 16)
                {
                    stdButtons = stdButtons | TaskDialogStandardButtons.Retry;
                }

                // The owner handle comes from the main window, which the dialog centres over.
                taskDialog.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
                taskDialog.Icon = icon;
                taskDialog.StandardButtons = stdButtons;
                taskDialog.InstructionText = instruction;
                taskDialog.Caption = caption;
                taskDialog.Text = content;
            };

            // Invoke waits until the settings are applied on the UI thread, so Show below sees a
            // fully configured dialog.
            AppCore.UIDispatcher.Invoke(create,
                System.Windows.Threading.DispatcherPriority.DataBind);

            return taskDialog.Show();
        }

        #region IHubItem Members

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                // Hands out the lazy import itself, so callers can read its metadata without
                // creating the plugin.
                return _learnView;
            }
        }

        public void Initialize()
        {
            
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;

        #endregion
    }
}

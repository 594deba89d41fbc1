/*
 * Shows a hub tile for an external update program and launches that program when the tile is
 * clicked. The tile appears only when the program's start path points to an existing file and the
 * current account is not a guest account. A click logs a metric. In audit mode it then shows a
 * localized task dialog, if a localization service is present. Otherwise it checks the path again,
 * saves the shell's plugin state, maximizes the content panel and starts the program as a separate
 * process.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.AuditMode;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.UserAccountCheck;

namespace ManagePELVOVANUpdatePL.View.Hub
{
	/// <summary>
	/// HubItem View User Control of PELVOVAN Update
	/// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport(Constant.HubName, "10.H_HubAreaTitle_4a", "10.H_HubAreaText_4b", Constant.PLUGIN_NAME, 40)]
	public partial class HubItemPELVOVANUpdate : UserControl ,IHubItem
		
    {
        /// <summary>
        /// MEF supplies this field. AllowDefault lets it stay null when no export exists, and
        /// AllowRecomposition lets it be replaced later, so it may be null at any use.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;
       

		/// <summary>
		/// Constructor of the User Control
		/// </summary>
		public HubItemPELVOVANUpdate()
		{
			InitializeComponent();
			// Bindings in the XAML resolve against this control's own properties.
			this.DataContext = this;
		}

		/// <summary>
		/// Get the view of the HubItem
		/// </summary>
		/// <returns>The UI Element is the hubitemview of PELVOVAN Update</returns>
		public UIElement GetHubItemVisual()
		{
			string path = VCCommonFunc.Instance.GetPELVOVANUpdateStartPath();
            IUserAccountCheck userAccount=AppCore.ApplicationService.GetInstanceOf<IUserAccountCheck>();
		    // Returning null instead of the control withholds the visual, and all three conditions
		    // must hold: for example, an existing file with a guest account still yields null.
		    return (!string.IsNullOrEmpty(path) && File.Exists(path) && !userAccount.IsGuestAccount())
                ? this
                : null;
		}

		/// <summary>
		/// Navigate to the PELVOVAN Update Content 
		/// </summary>
		public void NavigateToContent()
		{
            MetricsController.LogItem("ManageSoftware", "PELVOVAN Update", "Click");
		    IAuditMode auditMode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
            // A missing audit-mode service counts as not being in audit mode, so navigation goes
            // ahead.
            if (auditMode != null && auditMode.IsInAuditMode())
            {
                if (_localizationService != null)
                {
                    // A missing resource falls back to its key in brackets, so the dialog still
                    // has text.
                    var localizedMessage = _localizationService.GetLocalizedResource("", "FeatureNotSupportedInAuditMessage")
                                           ?? string.Format("[{0}]", "FeatureNotSupportedInAuditMessage");
                    var localizedCaption = _localizationService.GetLocalizedResource("", "02.00_Logo_A")
                                           ?? string.Format("[{0}]", "02.00_Logo_A");
                    // The result is ignored; the dialog only informs and requests just the OK
                    // flag.
                    TaskDialogResult result = ShowTaskDialog(localizedCaption.ToString(),
                        localizedMessage.ToString(),
                        String.Empty, (int)(Dlg_Button.OK), TaskDialogStandardIcon.None);
                }
            }
            else
                NavigateToUpdateView();
		}

		public Lazy<IPlugin, IPluginMetadata> Plugin
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Navigate to the Update View
		/// </summary>
		private void NavigateToUpdateView()
		{
			try
			{
				//launch pelvovan update
                string path = VCCommonFunc.Instance.GetPELVOVANUpdateStartPath();
                // The path is checked again because the file can disappear between the hub showing
                // the item and the click.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    INavigationManager navManager = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                    // Shell state is saved before the panel is maximized and the program started;
                    // nothing waits for the started process.
                    navManager.SaveCurrentPluginState();
                        navManager.SetContentPanelSize(ShellState.Maximized);
                    ProcessStartInfo startInfo = new ProcessStartInfo(path);
                    Process.Start(startInfo);
                }
                else
                {
                    // When there is no file, the user sees a localized information box instead of
                    // a launch.
                    string message = _localizationService.GetLocalizedResource<String>("", "05.00_Message_12");
                    string caption = _localizationService.GetLocalizedResource<string>("", "06.30_Logo_1");
                    MessageBoxResult result = MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
			}
			catch
			{
			}
		}

		/// <summary>
		/// Initialization
		/// </summary>
		public void Initialize()
		{
			
		}

		/// <summary>
		/// The event for HubItem's text change
		/// </summary>
		public event EventHandler<HubItemTextEventArgs> TextChange;

        private TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
            TaskDialog taskDialog = new TaskDialog();
            // All dialog setup is gathered into one action so it can run on the UI dispatcher.
            Action taskDialogAction = () =>
            {
                TaskDialogStandardButtons dlgBtns = TaskDialogStandardButtons.None;

                // Each Dlg_Button flag found in buttonSet adds its matching standard button; for
                // example, YES combined with NO yields Yes and No buttons.
                if ((buttonSet & (int)Dlg_Button.YES) == (int)Dlg_Button.YES)
                    dlgBtns |= TaskDialogStandardButtons.Yes;

                if ((buttonSet & (int)Dlg_Button.CANCEL) == (int)Dlg_Button.CANCEL)
                    dlgBtns |= TaskDialogStandardButtons.Cancel;

                if ((buttonSet & (int)Dlg_Button.OK) == (int)Dlg_Button.OK)
                    dlgBtns |= TaskDialogStandardButtons.Ok;

                if ((buttonSet & (int)Dlg_Button.NO) == (int)Dlg_Button.NO)
                    dlgBtns |= TaskDialogStandardButtons.No;

                if ((buttonSet & (int)Dlg_Button.CLOSE) == (int)Dlg_Button.CLOSE)
                    dlgBtns |= TaskDialogStandardButtons.Close;

                if ((buttonSet & (int)Dlg_Button.RETRY) == (int)Dlg_Button.RETRY)
                    dlgBtns |= TaskDialogStandardButtons.Retry;

                // The owner handle comes from parentWindow, or from the application's main window
                // when none is given, and the dialog centers over it.
                System.Windows.Interop.WindowInteropHelper interopHelper =
                    new System.Windows.Interop.WindowInteropHelper(parentWindow ?? Application.Current.MainWindow);

                taskDialog.OwnerWindowHandle = interopHelper.Handle;
                taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;

                taskDialog.Icon = icon;

                taskDialog.StandardButtons = dlgBtns;
                taskDialog.InstructionText = instruction;
                taskDialog.Caption = caption;
                taskDialog.Text = content;
            };

            // Invoke blocks until the action has run at DataBind priority, so every property is
            // set before Show is called.
            AppCore.UIDispatcher.Invoke(taskDialogAction, System.Windows.Threading.DispatcherPriority.DataBind);

            // Show returns the standard button that closed the dialog.
            return taskDialog.Show();
        }
	}
}

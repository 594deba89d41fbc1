/*
 * Shows the progress of an applications-and-drivers reinstall run by the AppsDriversRecovery
 * object passed to the constructor, then shows a completion screen that offers a forced restart.
 * The constructor attaches this window's handlers to that object's events and only then starts
 * Install, so the handlers are in place before any notification is raised; they are detached on
 * unload. Progress and status text reach the view through PercentText and InstallationStatus,
 * which raise change notification. Finished, failed-module and media-required events are run
 * synchronously on the window's dispatcher. The media dialog also records that optical media was
 * used, which adds a remove-disc note to the restart prompt.
 */
using System;
using System.Text;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Management;

using VAIOREAD;
using MiteVelToolkit.Styles;
using MiteVelToolkit.Metrics;

using MiteVel.Utilities.VCUtilities;
using System.Windows.Controls;
using VCREAD.Properties;
 
namespace VCREAD
{
    /// <summary>
    /// Interaction logic for InstallingSoftware.xaml
    /// </summary>
    public partial class InstallingSoftware : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private MiteVel.Utilities.VCUtilities.VCCommonFunc VCComm;
        new AccFunctions acc = new AccFunctions();
        /// <summary>
        /// Compared case-insensitively against the property name raised by AppsDriversRecovery, so
        /// only its progress changes update PercentText.
        /// </summary>
        const string PROGRESS = "Progress";
        const string CAPTION = "PELVOVAN Care";
        /// <summary>
        /// Index of the window style word for GetWindowLong and SetWindowLong; Window_Loaded and
        /// WndProc both use it.
        /// </summary>
        const int GWL_STYLE = -16;
        /// <summary>
        /// System menu style bit, cleared in Window_Loaded so the title bar loses its system menu.
        /// </summary>
        const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Kept in statusId by SetReinstallCompleteUI; only Error and Canceled change the header
        /// text.
        /// </summary>
        private enum StatusId
        {
            Complete,
            Canceled,
            Error
        }

        /// <summary>
        /// Only Optical changes the restart prompt in ShutdownSystem, and only
        /// DisplayMediaRequiredDialog sets it, so the prompt stays HardDrive unless recovery media
        /// was requested.
        /// </summary>
        private enum PartitionId
        {
            HardDrive,
            Optical,
            USBFlash
        }

        /// <summary>
        /// Signature used to marshal one event-args object onto the dispatcher for
        /// CompleteAppDriversRecovery and AppSetupFailed.
        /// </summary>
        public delegate void RecoveryDelegate(object arg);
        /// <summary>
        /// Signature for running DisplayMediaRequiredDialog on the dispatcher so its bool answer
        /// returns to the caller.
        /// </summary>
        public delegate bool MediaRequiredDelegate(int discIndex);

        private AppsDriversRecovery appsDriversRecovery;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        string installationStatus = string.Empty;
        string percentText = string.Empty;

        StatusId statusId = StatusId.Complete;
        PartitionId partitionId = PartitionId.HardDrive;

        /// <summary>
        /// Handlers are attached before InitializeComponent and before Install, so events raised
        /// while Install is running already have handlers.
        /// </summary>
        public InstallingSoftware(AppsDriversRecovery adr)
        {
            VCComm = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance;
            appsDriversRecovery = adr;

            // subscribe to events
            SubscribeToVCIEvents();

            InitializeComponent();
            
            // Starts on the progress grid, with the completion grid hidden until
            // SetReinstallCompleteUI swaps them.
            grdInstall.Visibility = Visibility.Visible;
            grdComplete.Visibility = Visibility.Collapsed;
            // Cancel stays hidden and disabled, so nothing on this window can cancel a running
            // install.
            btnCancel.Visibility = Visibility.Collapsed;
            btnCancel.IsEnabled = false;

            try
            {
                    // All applications and drivers are requested; completion is reported later
                    // through InstallFinishedEvent.
                    appsDriversRecovery.Install(InstallFilter.ALL);
            }
            catch (Exception ex)
            {
                LogException(ex);
                // A synchronous failure is turned into FAILED finished-args so the window shows
                // the same error screen as an asynchronous failure; the exception is passed on
                // only when it is a VRCException.
                CompleteAppDriversRecovery(new InstallFinishedEventArgs(InstallStatus.FAILED, ex is VRCException ? ex as VRCException : null));
            }
        }

        public AppsDriversRecovery VRCAppsDriversRecovery
        {
            get { return appsDriversRecovery; }
        }

        /// <summary>
        /// Bound status line; each set raises PropertyChanged so the view refreshes.
        /// </summary>
        public string InstallationStatus
        {
            get { return installationStatus; }
            set
            {
                installationStatus = value;
                NotifyPropertyChanged("InstallationStatus");
            }
        }

        /// <summary>
        /// Bound percentage text such as "50%", written by OnPropertyChanged.
        /// </summary>
        public string PercentText
        {
            get { return percentText; }
            set
            {
                percentText = value;
                NotifyPropertyChanged("PercentText");
            }
        }

        /// <summary>
        /// Must detach exactly the handlers SubscribeToVCIEvents attached; called from
        /// Window_Unloaded.
        /// </summary>
        void UnsubscribeFromVCIEvents()
        {
            appsDriversRecovery.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            appsDriversRecovery.InstallStatusEvent -=new AppsDriversRecovery.InstallStatusEventHandler(OnInstallStatus);
            appsDriversRecovery.InstallFinishedEvent -=new AppsDriversRecovery.InstallFinishedEventHandler(OnInstallFinished);
            appsDriversRecovery.RecoveryMediaRequiredEvent -=new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
            appsDriversRecovery.SetupFailedEvent -=new AppsDriversRecovery.SetupFailedEventHandler(OnSetupFailed);
        }

        void SubscribeToVCIEvents()
        {
            appsDriversRecovery.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            appsDriversRecovery.InstallStatusEvent +=new AppsDriversRecovery.InstallStatusEventHandler(OnInstallStatus);
            appsDriversRecovery.InstallFinishedEvent +=new AppsDriversRecovery.InstallFinishedEventHandler(OnInstallFinished);
            appsDriversRecovery.RecoveryMediaRequiredEvent +=new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
            appsDriversRecovery.SetupFailedEvent +=new AppsDriversRecovery.SetupFailedEventHandler(OnSetupFailed);
        }


        /// <summary>
        /// Maps a VRCException error code to readable text; other exception types, and codes not
        /// listed, leave the text empty.
        /// </summary>
        void LogException(Exception ex)
        {
            if (ex is VRCException)
            {
                VRCException vrcEx = ex as VRCException;
                string logMessage = (string)string.Empty.Clone();

                switch (vrcEx.ErrorCode)
                {
                    case VRCErrorCodes.ACCESS_DENIED:
                        logMessage = "Access Denied";
                        break;
                    case VRCErrorCodes.BOOTPE_RECOVERY_FAILED:
                        logMessage = "Boot PE Recovery Failed";
                        break;
                    case VRCErrorCodes.COPY_FAILED:
                        logMessage = "Copy Failed";
                        break;
                    case VRCErrorCodes.FAILED_TO_CREATE_FOLDER:
                        logMessage = "Failed To Create Folder";
                        break;
                    case VRCErrorCodes.IDF_NOT_FOUND:
                        logMessage = "Idf Not Found";
                        break;
                    case VRCErrorCodes.INSTALLATION_FAILED:
                        logMessage = "Installation Failed";
                        break;
                    case VRCErrorCodes.INVALID_ARG:
                        logMessage = "Invalid Arg";
                        break;
                    case VRCErrorCodes.MISSING_OR_CORRUPTED_FILES:
                        logMessage = "Missing Or Corrupted Files";
                        break;
                    case VRCErrorCodes.NO_AC_POWER:
                        logMessage = "No AC Power";
                        break;
                    case VRCErrorCodes.NO_OPTICAL_DRIVE:
                        logMessage = "No Optical Drive";
                        break;
                    case VRCErrorCodes.NO_RECOVERY_PARTITION:
                        logMessage = "No Recovery Partition";
                        break;
                    case VRCErrorCodes.OUT_OF_MEMORY:
                        logMessage = "Out Of Memory";
                        break;
                    case VRCErrorCodes.PROCESSING_IDF:
                        logMessage = "Processing IDF";
                        break;
                    case VRCErrorCodes.SUBSYSTEM:
                        logMessage = "Subsystem";
                        break;
                }
            }
        }

        /// <summary>
        /// Swaps the progress grid for the completion grid. For Complete the header keeps the text
        /// it already has. A null or empty message leaves tbMessage as it is and tbMessage2
        /// visible; any other message replaces tbMessage and hides tbMessage2.
        /// </summary>
        void SetReinstallCompleteUI(StatusId id, string message)
        {
            grdInstall.Visibility = Visibility.Collapsed;
            grdComplete.Visibility = Visibility.Visible;
    
            statusId = id;

            switch(statusId)
            {
                case StatusId.Error:
                    tbHeader.Text = VCComm.ReadResourceValue("PELVOVANTextResource", "InstallationErrorHeader"); // "Error";
                    break;
                case StatusId.Canceled:
                    tbHeader.Text = VCComm.ReadResourceValue("PELVOVANResource", "InstallationCanceled");// "Installation Canceled";
                    break;
            }

            if (!string.IsNullOrEmpty(message))
            {
                tbMessage.Text = message;
                tbMessage2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds an error message from a format resource and the failing module name, then shows
        /// it on the error screen.
        /// </summary>
        void ErrorAppDriversRecovery(object arg)
        {
            SetupFailedEventArgs sfArgs = arg as SetupFailedEventArgs;
            string errorMessage = string.Format(VCComm.ReadResourceValue("PELVOVANResource", "InstallationFailed"), sfArgs.ModuleName);
            SetReinstallCompleteUI(StatusId.Error, errorMessage);
        }

        /// <summary>
        /// Chooses the completion screen from the finished status: FAILED gives Error, CANCELED
        /// gives Canceled, and any other status gives Complete with no message, so the existing
        /// message texts stay visible.
        /// </summary>
        void CompleteAppDriversRecovery(object arg)
        {
            InstallFinishedEventArgs ifinArgs = arg as InstallFinishedEventArgs;

            if (ifinArgs.Status == InstallStatus.FAILED)
            {
                string errorMessage = VCComm.ReadResourceValue("PELVOVANResource", "FailedInstallStatus");
                SetReinstallCompleteUI(StatusId.Error, errorMessage);
            }
            else if (ifinArgs.Status == InstallStatus.CANCELED)
            {
                string errorMessage = VCComm.ReadResourceValue("PELVOVANResource", "InstallationCanceled");
                SetReinstallCompleteUI(StatusId.Canceled, errorMessage);
            }
            else
            {
                SetReinstallCompleteUI(StatusId.Complete, string.Empty);
            }
        }

        /// <summary>
        /// Asks the user to confirm a restart and, on OK, requests one through WMI; Cancel does
        /// nothing.
        /// </summary>
        void ShutdownSystem()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(VCComm.ReadResourceValue("PELVOVANResource", "RestartWindowsWarning"));
   
            // HardDrive and USBFlash add nothing, so only Optical appends the remove-disc sentence
            // after a space.
            switch (partitionId)
            {
                case PartitionId.Optical:
                    sb.Append(" ");
                    sb.Append(VCComm.ReadResourceValue("PELVOVANResource", "RemoveDiscFromDrive"));
                    break;
                case PartitionId.USBFlash:
                    break;
            }

            TaskDialogResult result = TaskDialogWrapper.Show(this, 
                                                              CAPTION, 
                                                              sb.ToString(), 
                                                              string.Empty, 
                                                              TaskDialogCommonButtons.OK | TaskDialogCommonButtons.Cancel, 
                                                              TaskDialogStandardIcon.Information);

                if (result == TaskDialogResult.Ok)
                {
                    ManagementBaseObject outParams = null;

                    // WMI class whose Win32Shutdown method performs the restart; privileges are
                    // enabled on its scope before the method is invoked.
                    ManagementClass prim = new ManagementClass("Win32_OperatingSystem");

                    prim.Get();
                    // Enables required privilege 
                    prim.Scope.Options.EnablePrivileges = true;

                    ManagementBaseObject inparams = prim.GetMethodParameters("Win32Shutdown");

                    // Flags description
                    // 0 (0x0) Log Off
                    // 4 (0x4) Forced Log Off (0 + 4)
                    // 1 (0x1) Shutdown
                    // 5 (0x5) Forced Shutdown (1 + 4)
                    // 2 (0x2) Reboot
                    // 6 (0x6) Forced Reboot (2 + 4) 
                    // 8 (0x8) Power Off, 12 (0xC) Forced Power Off (8 + 4) 

                    inparams["Flags"] = "6";
                    // Flags 6 is the forced reboot from the table above.
                    inparams["Reserved"] = "0";

                    // Win32Shutdown is invoked on each operating-system instance the class
                    // returns.
                    foreach (ManagementObject objOS in prim.GetInstances())
                     {
                         outParams = objOS.InvokeMethod("Win32Shutdown", inparams, null); 
                     }
                }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so setting a property with no
        /// binding does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shows the insert-media dialog modally for the requested disc index; a null dialog result
        /// becomes false, so closing the dialog without an answer reports that the media was not
        /// supplied.
        /// </summary>
        private bool DisplayMediaRequiredDialog(int discIndex)
        {
           
            // ShutdownSystem adds the remove-disc text only for Optical, so setting Optical
            // here makes the restart prompt include that text.
            partitionId = PartitionId.Optical;
            InserMedia insertMedia = new InserMedia(discIndex);
            insertMedia.Owner = this;
            bool? result = insertMedia.ShowDialog();

            return result.GetValueOrDefault();
        }

        //////////////////////////////////
        // Start PELVOVANReadInterface events
        //////////////////////////////////
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Events from any other sender are ignored.
            AppsDriversRecovery adr = sender as AppsDriversRecovery;
            if (adr != null)
            {
                if (string.Compare(e.PropertyName, PROGRESS, true) == 0)
                {
                    // Rounds half away from zero before formatting, for example 49.5 gives "50%"
                    // and 12.4 gives "12%".
                    int progressPercent = (int) Math.Round(adr.Progress, MidpointRounding.AwayFromZero);
                    PercentText = string.Format("{0}%", progressPercent);
                }
            }
        }

        /// <summary>
        /// Maps each install action to a status line; INSTALLING inserts the module name into a
        /// format resource, and any action not listed leaves the status unchanged.
        /// </summary>
        void OnInstallStatus(object sender, InstallStatusEventArgs ise)
        {
            switch (ise.Action)
            {
                case InstallAction.COPYING_FILES:
                    InstallationStatus = VCComm.ReadResourceValue("PELVOVANResource", "CopyingFiles"); // "Copying Files";
                    break;
                case InstallAction.INSTALLING:
                    InstallationStatus = string.Format(VCComm.ReadResourceValue("PELVOVANResource", "InstallingProgram"), ise.ModuleName);
                    break;
                case InstallAction.COMPLETED:
                    InstallationStatus = VCComm.ReadResourceValue("PELVOVANResource", "Completed"); // "Completed";
                    break;
            }
        }

        /// <summary>
        /// Sets the status text, and on success records a metrics item for each selected
        /// application and driver; it then runs CompleteAppDriversRecovery on the dispatcher and
        /// waits until it returns.
        /// </summary>
        void OnInstallFinished(object sender, InstallFinishedEventArgs ife)
        {
            
            switch (ife.Status)
            {
                case InstallStatus.SUCCEEDED:
                    InstallationStatus = VCComm.ReadResourceValue("PELVOVANResource", "SucceededInstallStatus"); // "Completed"
                    foreach (ModuleView module in appsDriversRecovery.Applications)
                        if (module.IsSelected) MetricsController.LogItem("RecoveryRestore", "AppDriverInstalled", module.Name, null);
                    foreach (ModuleView module in appsDriversRecovery.Drivers)
                        if (module.IsSelected)  MetricsController.LogItem("RecoveryRestore", "AppDriverInstalled", module.Name, null);
                    break;
                case InstallStatus.FAILED:
                    InstallationStatus = VCComm.ReadResourceValue("PELVOVANResource", "FailedInstallStatus"); // "Failed"
                    break;
                case InstallStatus.CANCELED:
                    InstallationStatus = VCComm.ReadResourceValue("PELVOVANResource", "CanceledInstallStatus"); // "Canceled";
                    break;
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new RecoveryDelegate(CompleteAppDriversRecovery), ife);
        }

        /// <summary>
        /// Shows a modal error dialog naming the module that failed to install.
        /// </summary>
        void AppSetupFailed(object arg)
        {
            SetupFailedEventArgs sfArgs = arg as SetupFailedEventArgs;

            TaskDialogWrapper.Show(this, CAPTION,
                                    string.Format(VCComm.ReadResourceValue("PELVOVANResource", "ProgramNotInstalledInfo"), sfArgs.ModuleName),
                                    string.Empty, 
                                    TaskDialogCommonButtons.OK, 
                                    TaskDialogStandardIcon.Error);
        }

        /// <summary>
        /// Runs AppSetupFailed on the window's dispatcher at Send priority; Dispatcher.Invoke
        /// blocks the raiser until the user closes the dialog.
        /// </summary>
        void OnSetupFailed(object sender, SetupFailedEventArgs sfe)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new RecoveryDelegate(AppSetupFailed), sfe);
        }

        /// <summary>
        /// Runs the media dialog on the dispatcher and returns its answer to AppsDriversRecovery,
        /// which waits for it because Dispatcher.Invoke is synchronous.
        /// </summary>
        bool OnRecoveryMediaRequired(int mediaIndex)
        {
            return (bool)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                new MediaRequiredDelegate(DisplayMediaRequiredDialog), mediaIndex);
        }
        ////////////////////////////////
        // End PELVOVANReadInterface events
        ////////////////////////////////

        #region Window event handlers
        

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Disable system menu
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Reads the current style and clears only the system menu bit, leaving the other style
            // bits as they are.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            
            // Any failure in software rendering setup, hook installation or rectangle capture is
            // ignored, so the window still opens.
            try
            {
                // rendering as software always
                AccFunctions _accFunctions = new AccFunctions();
                // The result is written back to the shared application property, which is also
                // what the call receives as input.
                Application.Current.Properties["renderSWOption"] = _accFunctions.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);
                
                // Stored for WndProc and Window_LocationChanged, which both read the handle and
                // _rect.
                _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                System.Windows.Interop.HwndSource.FromHwnd(_hwnd).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
                // Captures the window's current screen rectangle, which WndProc uses as the
                // maximized bounds.
                MiteVelToolkit.Styles.MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
            catch
            {
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Last recorded window rectangle; its width and height become the maximum size in WndProc.
        /// </summary>
        private MiteVelToolkit.Styles.MaxWindowStyleType.RECT _rect = new MiteVelToolkit.Styles.MaxWindowStyleType.RECT();
        private IntPtr _hwnd;
        /// <summary>
        /// Detaches the event handlers so the recovery object no longer calls into this window.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromVCIEvents();
        }

        /// <summary>
        /// The window closes whether or not the user confirmed the restart.
        /// </summary>
        private void btnNow_Click(object sender, RoutedEventArgs e)
        {
            ShutdownSystem();
            this.Close();
        }

        #endregion

        /// <summary>
        /// Refreshes _rect only while the left edge is at or right of zero, so positions with a
        /// negative left edge are not recorded.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (((Window)sender).Left >= 0)
            {
                MiteVelToolkit.Styles.MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        /// <summary>
        /// Handles only WM_GETMINMAXINFO; every other message is passed to the default handling
        /// with handled left false.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == MiteVelToolkit.Styles.MaxWindowStyleType.WM_GETMINMAXINFO)
                {
                    MiteVelToolkit.Styles.MaxWindowStyleType.MINMAXINFO mmi = (MiteVelToolkit.Styles.MaxWindowStyleType.MINMAXINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(MiteVelToolkit.Styles.MaxWindowStyleType.MINMAXINFO));
                    // For example, with left 100, right 900, top 50 and bottom 650, the maximized
                    // window is 800 by 600 and sits at (100, 50).
                    mmi.ptMaxSize.x = _rect.right - _rect.left;
                    mmi.ptMaxSize.y = _rect.bottom - _rect.top;
                    mmi.ptMaxPosition.x = _rect.left;
                    mmi.ptMaxPosition.y = _rect.top;

                    // Writes the edited structure back into the buffer the system supplied, so the
                    // new limits take effect.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(mmi, lParam, true);

                    int iStyle = MiteVelToolkit.Styles.MaxWindowStyleType.GetWindowLong(_hwnd, GWL_STYLE);

                    // remove the maximized style
                    if (iStyle != 0)
                    {
                        MiteVelToolkit.Styles.MaxWindowStyleType.SetWindowLong(_hwnd, GWL_STYLE, iStyle & ~0x01000000);
                    }

                    // Marks the message handled so WPF does not replace these limits with its own.
                    handled = true;
                }
            }
            catch (Exception)
            {
            }


            // Returns zero in every case, including when the message was handled or an exception
            // was ignored.
            return IntPtr.Zero;
        }
    }
}

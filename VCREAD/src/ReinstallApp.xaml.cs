/*
 * Runs a three-step wizard window for reinstalling applications and drivers: an intro page, a
 * checklist of modules and a start page. On load, the shared AppsDriversRecovery object lists the
 * modules, either right away or later through its list-ready event. Its media, mismatch,
 * shutdown-block and list-ready events may be raised from other threads, so each handler hops onto
 * the window's dispatcher, which for the dialog questions makes the caller wait for the user's
 * answer. The stepId field and the Back and Next handlers decide which grid is visible. On the
 * final Next, the selection goes to a modal InstallingSoftware window, and closing unhooks the
 * events and disposes the recovery object.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Styles;
using VAIOREAD;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace VCREAD
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public partial class ReinstallApp : System.Windows.Window
  {
        /// <summary>
        /// Sets the Windows AppUserModelID for the current process, which the shell uses to group
        /// its taskbar entries; the constructor calls it first, before any window exists.
        /// </summary>
        [DllImport("Shell32.dll")]
        static extern IntPtr SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        /// <summary>
        /// The window title; it is also used by FindWindow to get this window's handle and to leave
        /// an entry with this same name out of the application list.
        /// </summary>
        const string CAPTION = "PELVOVAN Care";

    [DllImport("User32.dll")]
    public static extern int FindWindow(string lpClassName,
      string lpWindowName);

    /// <summary>
    /// Registers a reason string that Windows shows when shutdown is blocked for the given window
    /// handle.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool ShutdownBlockReasonCreate(int hWnd,
              [MarshalAs(UnmanagedType.LPWStr)]string pwszReason);


    #region [Variable]

    /// <summary>
    /// Created in the constructor and owned by this window; its events are unhooked and it is
    /// disposed in UnsubscribeFromVCIEvents when the window closes, and it is also handed to
    /// InstallingSoftware.
    /// </summary>
    AppsDriversRecovery appsDriversRecovery;
    /// <summary>
    /// Set in the Loaded handler; until then it is zero, and WndProc and Window_LocationChanged
    /// both use it to read or change this window's style and rectangle.
    /// </summary>
    private IntPtr _hwnd;

        /// <summary>
        /// Name of the registry value read by VCIEnableLog, followed by the only strings it turns
        /// into a log level.
        /// </summary>
        const string LOGGING_LEVEL = "LoggingLevel";
        const string LOGGING_DEBUG = "Debug";
        const string LOGGING_WARNING = "Warning";
        const string LOGGING_INFO = "Info";
        const string LOGGING_ERROR = "Error";

        /// <summary>
        /// Ends the whole process with exit code 0 at once, so no later constructor code runs; any
        /// exception from the exit call is swallowed.
        /// </summary>
        private void exit_application()
        {
            try
            {
                Environment.Exit(0);
            }
            catch (Exception)
            {
            }
        }


    #endregion [Variable]

    AccFunctions acc = new AccFunctions(); //Client's render with software mode fixing.
    private MiteVel.Utilities.VCUtilities.VCCommonFunc VCComm = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance;

    #region [Constructor]
    /// <summary>
    /// The stepId field initializer has already run here, so the window always starts on the Intro
    /// step with its grid showing and Back disabled. A wait cursor covers the setup and is cleared
    /// in the finally block, even when setup throws.
    /// </summary>
    public ReinstallApp()
    {
        IntPtr r = SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");

          Mouse.OverrideCursor = Cursors.Wait;
          try
      {
          // Counts running processes that share this executable's name; more than one means
          // another copy is already open, so this one exits before any UI is built.
          int count = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length;
                if (count > 1)
                {
                    exit_application();
                }
        InitializeComponent();

        grdIntro.Visibility = Visibility.Visible;
        grdSelect.Visibility = Visibility.Collapsed;
        grdStart.Visibility = Visibility.Collapsed;

        //CR0781- Bug 1249086
        VCIEnableLog();

        //  For reinstall app  
        appsDriversRecovery = new AppsDriversRecovery(VCComm.ReadResourceValue("PELVOVANResource", "ReinstallAppWindowsShutdown"));
        // These three handlers stay subscribed for the window's lifetime. AppDriverFinalized drops
        // the first two once the list is ready, and UnsubscribeFromVCIEvents removes all three on
        // close.
        appsDriversRecovery.RecoveryMediaRequiredEvent += new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
        appsDriversRecovery.MismatchEvent += new AppsDriversRecovery.MismatchEventHandler(OnMismatch);
        appsDriversRecovery.ShutdownBlockEvent += new AppsDriversRecovery.ShutdownBlockEventHandler(OnShutdownBlock);

        MetricsController.LogItem("RecoveryRestore", "ReinstallAppDriver", "Click");

        if (stepId == StepId.Intro) btnBack.IsEnabled = false;
          }
          catch (Exception ex)
          {
              throw ex;
          }
          finally
          {
              Mouse.OverrideCursor = null;
          }
    }
    #endregion [Constructor]

    /// <summary>
    /// Common end point of list loading. Success unhooks the media and mismatch handlers and
    /// enables Next. Cancel closes quietly. Any other status shows an error, NoDrive having its own
    /// message, and then closes the window.
    /// </summary>
    private void AppDriverFinalized(ListStatus status)
    {
      if (status == ListStatus.Success)
      {
        appsDriversRecovery.RecoveryMediaRequiredEvent -= new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
        appsDriversRecovery.MismatchEvent -= new AppsDriversRecovery.MismatchEventHandler(OnMismatch);
        btnNext.IsEnabled = true;
      }
      else if (status == ListStatus.Cancel)
      {
        Close();
      }
      else
      {
        String message = String.Empty;

        switch (status)
        {
          case ListStatus.NoDrive:
            message = VCComm.ReadResourceValue("PELVOVANResource", "NoDriveInSystemREAD");
            break;
          default:
            message = VCComm.ReadResourceValue("PELVOVANResource", "ErrorGettingAppDriver");
            break;
        }

        TaskDialogWrapper.Show(this, CAPTION, message, String.Empty, TaskDialogCommonButtons.Close, TaskDialogStandardIcon.Error);
        Close();
      }
    }

    /// <summary>
    /// Runs on the UI thread after the recovery object reports the list it was still building.
    /// Success fetches the list again, and the finally block turns the outcome into Success or
    /// Error, so AppDriverFinalized runs even when fetching throws. Any other status is passed on
    /// as is.
    /// </summary>
    private void AppDriver_AppDriverListReady(ListStatus listStatus)
    {
      GotAppDriverList GetListResult = GotAppDriverList.Failure;
      if (listStatus == ListStatus.Success)
      {
        try
        {
          GetListResult = appsDriversRecovery.GetAppDriverList();
        }
        catch (Exception ex)
        {
          DisplayGetAppDriverListError(ex);
        }
        finally
        {
          AppDriverFinalized(GetListResult == GotAppDriverList.GotList ? ListStatus.Success : ListStatus.Error);
        }
      }
      else
      {
        AppDriverFinalized(listStatus);
      }

      // Clears the wait cursor that ucAppsDrivers_ContentRendered set when the list was pending.
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Answers the recovery object's question about whether to go on despite a mismatch between the
    /// recovery data and this system. None returns true without asking. Otherwise the answer is
    /// true only when the user picks Yes.
    /// </summary>
    private bool AppDriver_Mismatch(object sender, MismatchType type)
    {
      if (type != MismatchType.None)
      {
        Mouse.OverrideCursor = null;

        String message = String.Empty;
        String newMediaText = VCComm.ReadResourceValue("PELVOVANResource", "CreatedRecoveryPartition");

        switch (type)
        {
          case MismatchType.Bitness:
            int systemBitness = Directory.Exists(@"C:\Windows\syswow64") ? 32 : 64;
            message = String.Format(VCComm.ReadResourceValue("PELVOVANResource", ("PartitionBitnessDifference")), newMediaText, systemBitness);
            break;

          case MismatchType.OS:
            message = String.Format(VCComm.ReadResourceValue("PELVOVANResource", "PartitionOSDifference"), newMediaText);
            break;

          case MismatchType.Both:
            systemBitness = Directory.Exists(@"C:\Windows\syswow64") ? 32 : 64;
            message = String.Format(VCComm.ReadResourceValue("PELVOVANResource", "PartitionBitAndOSDifference"), newMediaText, systemBitness);
            break;
        }

        // The message stays empty if a mismatch value other than the three handled ones arrives.
        TaskDialogResult dialogResult = TaskDialogWrapper.Show(this, CAPTION, message, String.Empty, TaskDialogCommonButtons.YesNo, TaskDialogStandardIcon.Information);
        return (dialogResult == TaskDialogResult.Yes);
      }

      return true;
    }


    /// <summary>
    /// Dispatcher.Invoke runs the question on the UI thread at Send priority and blocks the calling
    /// thread until it returns, so the recovery object gets the user's answer back as the bool
    /// result.
    /// </summary>
    private bool OnMismatch(object sender, MismatchType type)
    {
      return (bool)this.Dispatcher.Invoke(DispatcherPriority.Send,
                                                           new MismatchDelegate(AppDriver_Mismatch),
                                                           sender, type);

    }

    /// <summary>
    /// Drops the wait cursor while asking for recovery media and restores it afterward, because the
    /// recovery work goes on after the answer. discIndex is not used in the prompt.
    /// </summary>
    private bool AppDriver_MediaRequired(int discIndex)
    {
      Mouse.OverrideCursor = null;

      String message = VCComm.ReadResourceValue("PELVOVANResource", "InsertRecoveryMedia");

      TaskDialogResult dialogResult = TaskDialogWrapper.Show(this, CAPTION, message, String.Empty, TaskDialogCommonButtons.YesNo, TaskDialogStandardIcon.Information);

      Mouse.OverrideCursor = Cursors.Wait;

      return (dialogResult == TaskDialogResult.Yes);
    }

    /// <summary>
    /// Moves the media prompt onto the UI thread and hands the Yes/No result back to the thread
    /// that raised the event.
    /// </summary>
    private bool OnRecoveryMediaRequired(int discIndex)
    {
      return (bool)this.Dispatcher.Invoke(DispatcherPriority.Send,
                                                           new MediaRequiredDelegate(AppDriver_MediaRequired),
                                                           discIndex);

    }

    // Update the UI from the dispatcher.
    private void OnAppDriverListReady(Object sender, ListStatus listStatus)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Send, new GetAppDriverDelegate(AppDriver_AppDriverListReady), listStatus);

    }

    /// <summary>
    /// Stores the flag in the application-wide ShutdownBlock property, then finds this window by
    /// its caption and registers the shutdown reason text on it.
    /// </summary>
    private void AppDriver_ShutdownBlock(bool bShutdownBlock)
    {
      System.Windows.Application.Current.Properties["ShutdownBlock"] = bShutdownBlock;

      int hwnd = FindWindow(null, CAPTION);
      if (hwnd != -1)
        ShutdownBlockReasonCreate(hwnd, VCComm.ReadResourceValue("PELVOVANResource", "ReinstallAppWindowsShutdown"));

    }
    // Update the UI from the dispatcher.
    private void OnShutdownBlock(Object sender, bool bShutdownBlock)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Send, new ShutdownDelegate(AppDriver_ShutdownBlock), bShutdownBlock);
    }

    /// <summary>
    /// Unhooks the recovery events and disposes the recovery object before the base close logic
    /// runs, so a late event cannot reach a closed window.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      UnsubscribeFromVCIEvents();
      base.OnClosed(e);
    }

    /// <summary>
    /// Starts the list load once the window is first drawn, after bringing the window to the front.
    /// Pending subscribes to the list-ready event and shows a wait cursor until
    /// AppDriver_AppDriverListReady clears it. Failure, also the result when the call throws,
    /// finalizes as Error. GotList finalizes as Success.
    /// </summary>
    private void ucAppsDrivers_ContentRendered(object sender, EventArgs e)
    {
      SetWindowsPos();

      GotAppDriverList GetListResult = GotAppDriverList.Failure;
      try
      {
        GetListResult = appsDriversRecovery.GetAppDriverList();
      }
      catch (Exception ex)
      {
        DisplayGetAppDriverListError(ex);
      }

      switch (GetListResult)
      {
        case GotAppDriverList.Pending:

          Mouse.OverrideCursor = Cursors.Wait;

          appsDriversRecovery.AppDriverListReadyEvent += new AppsDriversRecovery.AppDriverListReadyEventHandler(OnAppDriverListReady);

          break;
        case GotAppDriverList.Failure:

          AppDriverFinalized(ListStatus.Error);
          break;

        case GotAppDriverList.GotList:
          AppDriverFinalized(ListStatus.Success);
          break;
      }
    }

    /// <summary>
    /// Logs the click and opens help at a fixed topic number through a fresh AccFunctions instance.
    /// </summary>
    private void btnHelp_Click(object sender, RoutedEventArgs e)
    {

        MetricsController.LogItem("ReinstallApp", "Help", "Click");
      AccFunctions acc = new AccFunctions();
      acc.ShowHelp(60206);
    }

    //For Multi step window
    enum StepId
    {
      Intro = 0,
      Select = 1,
      Start = 2
    };
    /// <summary>
    /// Current wizard step; it decides which grid is visible and what Back and Next do. Next moves
    /// Intro to Select to Start and then launches the reinstall; Back moves one step toward Intro.
    /// </summary>
    StepId stepId = StepId.Intro;

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
      // Logs the step the user was on when Back was pressed. Back on Intro does nothing, because
      // the button is disabled there.
      MetricsController.LogItem("ReinstallApp", "Back", "Click", stepId.ToString());
      switch (stepId)
      {
        case StepId.Select:
          //grdIntro
          grdIntro.Visibility = Visibility.Visible;
          grdSelect.Visibility = Visibility.Collapsed;
          grdStart.Visibility = Visibility.Collapsed;

          stepId = StepId.Intro;

          btnBack.IsEnabled = false;
          btnNext.IsEnabled = true;

          break;

        case StepId.Start:
          //grdSelect
          grdIntro.Visibility = Visibility.Collapsed;
          grdSelect.Visibility = Visibility.Visible;
          grdStart.Visibility = Visibility.Collapsed;

          stepId = StepId.Select;

          // Puts back the plain Next caption that the Select-to-Start move replaced with the
          // start-reinstall text.
          btnNext.Content = VCComm.ReadResourceValue("PELVOVANResource", "Next");

          break;

      }

    }

    /// <summary>
    /// Returns true when the system is in audit mode, after telling the user the feature is not
    /// supported there; Next then stays on the Intro step.
    /// </summary>
    private bool IsAuditingMode()
    {
      bool auditMode = AuditMode.InAudit();
      if (auditMode)
      {
        TaskDialogWrapper.Show(this, CAPTION,
                   VCComm.ReadResourceValue("PELVOVANResource", "FeatureNotSupportedInAuditMessage"),
                   String.Empty, TaskDialogCommonButtons.Close, TaskDialogStandardIcon.None);
      }
      return auditMode;
    }

    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
        MetricsController.LogItem("ReinstallApp", "Next", "Click", stepId.ToString());
        switch (stepId)
      {
        case StepId.Intro:

          if (this.IsAuditingMode())
            return;

          //grdIntro
          grdIntro.Visibility = Visibility.Collapsed;
          grdSelect.Visibility = Visibility.Visible;
          grdStart.Visibility = Visibility.Collapsed;

          // Builds the list only the first time the Select page is shown. Later visits keep the
          // existing items and checkboxes and only recheck whether anything is selected.
          if (listWrapperModView.Count <= 0)
          PrepareSelectList();
          else
            UpdateSelectUI();

          {
            // Pins the type column to its current width and then sets it back to NaN (Auto), so it
            // sizes to its content again during the forced layout pass below.
            gvAppDriver.Columns[1].Width = gvAppDriver.Columns[1].ActualWidth;
            gvAppDriver.Columns[1].Width = Double.NaN;

            //Keep the fixed width of column 2, reset the width of column 1
            lvAppDriver.InvalidateMeasure();
            lvAppDriver.InvalidateArrange();
            lvAppDriver.UpdateLayout();
            // Gives the name column whatever space is left. A list 600 wide with a type column of
            // 150 gives 600 - 150 - 50 = 400; if the result is 0 or less, the old width stays.
            double tempWidth = lvAppDriver.ActualWidth - gvAppDriver.Columns[1].ActualWidth - 50;
            if (tempWidth > 0)
            {
              gvAppDriver.Columns[0].Width = tempWidth;
            }
            
          }

          stepId = StepId.Select;

          btnBack.IsEnabled = true;
          
          break;

        case StepId.Select:
          //grdSelect
          grdIntro.Visibility = Visibility.Collapsed;
          grdSelect.Visibility = Visibility.Collapsed;
          grdStart.Visibility = Visibility.Visible;

          stepId = StepId.Start;

          // On the Start page, the Next button becomes the button that begins the reinstall, and
          // the next click calls GotoReinstallUI.
          btnNext.Content = VCComm.ReadResourceValue("PELVOVANButtonResource", "startReinstallButton ");

          break;

        case StepId.Start:
          GotoReinstallUI();
          break;

      }
    }

    private void gvchAppDriverName_Click(object sender, RoutedEventArgs e)
    {
        MetricsController.LogItem("ReinstallApp", "SortListByName", "Click");
        // Each header passes the property path of its column for the sort; "ModView.Name" and
        // "ModView.Description" go through WrapperModuleView.ModView.
        SortListByColumnHeader(e.OriginalSource as GridViewColumnHeader, "ModView.Name");

    }

    private void gvchAppDriverType_Click(object sender, RoutedEventArgs e)
    {
        MetricsController.LogItem("ReinstallApp", "SortListByType", "Click");
        SortListByColumnHeader(e.OriginalSource as GridViewColumnHeader, "Type");
    }



    private void gvchAppDriverDescr_Click(object sender, RoutedEventArgs e)
    {
        MetricsController.LogItem("ReinstallApp", "SortListByDesc", "Click");
        SortListByColumnHeader(e.OriginalSource as GridViewColumnHeader, "ModView.Description");

    }

    /// <summary>
    /// Rechecks whether any item is selected each time a checkbox changes, so Next is enabled only
    /// when at least one module is chosen.
    /// </summary>
    private void AppCheckBox_Checked(object sender, RoutedEventArgs e)
    {

      UpdateSelectUI();
    }

    /// <summary>
    /// Maps the LoggingLevel registry string to a log level: Debug gives LogAll, and Info, Warning
    /// and Error map to their own levels. A missing, empty or unknown value leaves logging off, and
    /// EnableLog is not called.
    /// </summary>
    private void VCIEnableLog()
    {
      LoggingLevel logLevel = LoggingLevel.Off;

      string strLogLevel = VCCommonFunc.GetRegistryValue(LOGGING_LEVEL);

      if (!string.IsNullOrEmpty(strLogLevel))
      {
        switch (strLogLevel)
        {
          case LOGGING_DEBUG:
            logLevel = LoggingLevel.LogAll;
            break;
          case LOGGING_INFO:
            logLevel = LoggingLevel.Info;
            break;
          case LOGGING_WARNING:
            logLevel = LoggingLevel.Warning;
            break;
          case LOGGING_ERROR:
            logLevel = LoggingLevel.Error;
            break;
          default:
            break;
        }
      }

      if (logLevel != LoggingLevel.Off)
        Utility.EnableLog(logLevel);
    }

    /// <summary>
    /// The exception is not shown; the user sees only the general error text.
    /// </summary>
    private void DisplayGetAppDriverListError(Exception ex)
    {
      TaskDialogWrapper.Show(this,
                        CAPTION,
                        VCComm.ReadResourceValue("PELVOVANResource", "ErrorGettingAppDriver"),
                        String.Empty,
                       TaskDialogCommonButtons.Close,
                       TaskDialogStandardIcon.Error);

    }

    /// <summary>
    /// Removes the handlers with new delegate instances, which works because delegate removal
    /// matches by target and method, not by instance. Dispose runs last, after no handler can be
    /// called.
    /// </summary>
    private void UnsubscribeFromVCIEvents()
    {
      appsDriversRecovery.RecoveryMediaRequiredEvent -= new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
      appsDriversRecovery.MismatchEvent -= new AppsDriversRecovery.MismatchEventHandler(OnMismatch);
      appsDriversRecovery.ShutdownBlockEvent -= new AppsDriversRecovery.ShutdownBlockEventHandler(OnShutdownBlock);
      appsDriversRecovery.Dispose();
    }

    /// <summary>
    /// Clears the selection list, shows the install window modally with the same recovery object,
    /// and closes this window once that dialog returns, which also disposes the recovery object
    /// through OnClosed.
    /// </summary>
    private void GotoReinstallUI()
    {
      listWrapperModView.Clear();

      InstallingSoftware installSoftWindow = new InstallingSoftware(appsDriversRecovery);
      installSoftWindow.Owner = this;

      installSoftWindow.ShowDialog();

      Close();
    }

    /// <summary>
    /// Delegate types that Dispatcher.Invoke needs in order to call the private handlers on the UI
    /// thread with typed arguments and results.
    /// </summary>
    private delegate void GetAppDriverDelegate(ListStatus listStatus);
    delegate bool MediaRequiredDelegate(int discIndex);
    delegate bool MismatchDelegate(object sender, MismatchType type);
    public delegate void ShutdownDelegate(bool shutdown);


    //For Reinstall selected window
    ArrayList listWrapperModView = new ArrayList();
    /// <summary>
    /// Row item for the list view. It pairs a module with its localized type text ("Application" or
    /// "Driver") and exposes the properties the columns bind to and sort on.
    /// </summary>
    public class WrapperModuleView
    {
      public ModuleView ModView
      {
        get { return modView; }
        set { modView = value; }
      }
      public string Type
      {
        get { return appType; }
      }
      /// <summary>
      /// Collapsed when the module has no description, so the description row takes no space for
      /// that item.
      /// </summary>
      public Visibility DescriptionAvailable
      {
        get
        {
          if (string.IsNullOrEmpty(modView.Description))
            return Visibility.Collapsed;
          else
            return Visibility.Visible;
        }
      }
      public ModuleView modView;
      public string appType;
    }
    /// <summary>
    /// Fills the list with applications first, leaving out any entry whose name equals the window
    /// caption, then with all drivers, each tagged with its localized type. Next starts disabled
    /// until something is checked.
    /// </summary>
    private void PrepareSelectList()
    {
      int noOfApps = 0;

      string textString = VCComm.ReadResourceValue("PELVOVANResource", "Application");
      foreach (object oneObject in appsDriversRecovery.Applications)
      {
        ModuleView moduleView = (ModuleView)oneObject;

        if (moduleView.Name != CAPTION)
        {
          WrapperModuleView wmView = new WrapperModuleView();
          wmView.modView = moduleView;
          wmView.appType = textString;
          listWrapperModView.Add(wmView);
          noOfApps++;
        }
      }

      textString = VCComm.ReadResourceValue("PELVOVANResource", "Driver");
      foreach (object oneObject in appsDriversRecovery.Drivers)
      {
        ModuleView moduleView = (ModuleView)oneObject;
        WrapperModuleView wmView = new WrapperModuleView();
        wmView.modView = moduleView;
        wmView.appType = textString;
        listWrapperModView.Add(wmView);
        noOfApps++;
      }

      lvAppDriver.ItemsSource = listWrapperModView;

      btnNext.IsEnabled = false;

      // Clears any selection, then raises a Click on the name header as if the user had clicked
      // it. On first use no header has been clicked yet, so the list starts sorted by name,
      // ascending, with the arrow shown.
      lvAppDriver.SelectedIndex = -1;
      RoutedEventArgs eventArgs = new RoutedEventArgs();
      eventArgs.RoutedEvent = Button.ClickEvent;
      eventArgs.Source = gvchAppDriverName;
      gvchAppDriverName.RaiseEvent(eventArgs);
    }

    /// <summary>
    /// Sorts through the default collection view of the list's source, not the ArrayList itself.
    /// Earlier sort descriptions are cleared first, so only one column is ever the sort key.
    /// </summary>
    private void Sort(string sortBy, System.Windows.Controls.ListView lv, ListSortDirection direction)
    {
      if (lv.ItemsSource == null)
        return;

      SortDescription sd = new SortDescription(sortBy, direction);
      ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);

      dataView.SortDescriptions.Clear();
      dataView.SortDescriptions.Add(sd);
      dataView.Refresh();

    }

    /// <summary>
    /// Sort state shared by all three column headers: the header clicked last, its arrow adorner
    /// and its direction.
    /// </summary>
    GridViewColumnHeader lastAppHeaderClicked = null;
    SortAdorner curAppAdorner = null;
    ListSortDirection lastAppDirection = ListSortDirection.Ascending;

    /// <summary>
    /// Clicks with no header, or on the padding area past the last column, are ignored. Clicking a
    /// new column sorts ascending, and clicking the same column again flips the direction. For
    /// example, Name gives ascending, Name again gives descending, and then Type gives ascending.
    /// The old arrow is removed before the new one is added.
    /// </summary>
    private void SortListByColumnHeader(GridViewColumnHeader headerClicked, string header)
    {
      if (headerClicked != null)
      {
        if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
        {
          ListSortDirection direction;
          if (headerClicked != lastAppHeaderClicked)
          {
            direction = ListSortDirection.Ascending;
          }
          else
          {
            if (lastAppDirection == ListSortDirection.Ascending)
            {
              direction = ListSortDirection.Descending;
            }
            else
            {
              direction = ListSortDirection.Ascending;
            }
          }

          // Sort
          Sort(header, lvAppDriver, direction);

          // Update adorner
          if (lastAppHeaderClicked != null)
            AdornerLayer.GetAdornerLayer(lastAppHeaderClicked).Remove(curAppAdorner);

          curAppAdorner = new SortAdorner(headerClicked, direction);

          AdornerLayer adoLayer = AdornerLayer.GetAdornerLayer(headerClicked);
          if (adoLayer != null)
            adoLayer.Add(curAppAdorner);

          lastAppHeaderClicked = headerClicked;
          lastAppDirection = direction;
        }
      }
    }

    /// <summary>
    /// Enables Next as soon as one module is found selected. An empty list or a list with nothing
    /// checked disables it.
    /// </summary>
    private void UpdateSelectUI()
    {
      if (listWrapperModView.Count > 0)
      {
        foreach (WrapperModuleView wmView in listWrapperModView)
        {
          if (wmView.modView.IsSelected)
          {
            btnNext.IsEnabled = true;
            return;
          }
        }
      }
      btnNext.IsEnabled = false;
    }

    /// <summary>
    /// Saves the software-rendering choice back into application properties. It then hooks WndProc
    /// into this window's message loop and records the window rectangle that WndProc uses for the
    /// maximized size. Any failure is swallowed, which leaves the hook or rectangle unset.
    /// </summary>
    private void ucAppsDrivers_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        AccFunctions acc = new AccFunctions();
        Application.Current.Properties["renderSWOption"] = acc.renderWithSoftware(
                                                        this, Application.Current.Properties["renderSWOption"]);

        //Client's max window mode doesn't work fine while taskbar is set to be automatically hidden,can't restore the maximized ClientUI window with left click.
        _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        HwndSource.FromHwnd(_hwnd).AddHook(new HwndSourceHook(WndProc));
        MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);


      }
      catch
      {

      }
    }

    private void ucAppsDrivers_SourceInitialized(object sender, EventArgs e)
    {
      SetWindowsPos();
    }

    /// <summary>
    /// Moves the window to the top of the z-order. The zero insert-after handle is HWND_TOP, and
    /// flags 1 and 2 are the Win32 SWP_NOSIZE and SWP_NOMOVE, so the zero position and size
    /// arguments are ignored.
    /// </summary>
    private void SetWindowsPos()
    {
        int iHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle.ToInt32();

        IntPtr zeroTop = new IntPtr(0);

        uint uintFlag1 = 0x0001;
        uint uintFlag2 = 0x0002;

        //To make it shows agin on the top.
        AccFunctions.SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle, zeroTop, 0, 0, 0, 0, (uint)uintFlag1 | (uint)uintFlag2);//2: to jump up;  1: to fix to zero  
    }

    /// <summary>
    /// Closing goes through OnClosed, so the recovery object is disposed on cancel as well.
    /// </summary>
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    /// <summary>
    /// Keeps the recorded rectangle in step with the window's position, but only while its left
    /// edge is not at a negative screen coordinate.
    /// </summary>
    private void Window_LocationChanged(object sender, EventArgs e)
    {
      //For right down and left down stop problem for ReinstallApp.
      if (((Window)sender).Left >= 0)
      {
        MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
      }
    }



    #region 0306 - For update ClientUI of bug1668968
    /// <summary>
    /// The window's screen rectangle as last captured; WndProc uses it as both the maximized size
    /// and the maximized position.
    /// </summary>
    private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
    /// <summary>
    /// Handles the message whose lParam carries a MINMAXINFO: the maximized size and position are
    /// set to the saved rectangle. A rect from left 100 to right 900 gives a maximized width of 800
    /// at x 100. It then clears the maximize style bit and marks the message handled. Other
    /// messages pass through, and errors are swallowed.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      try
      {
        switch (msg)
        {
          case 0x24:

            MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));
            mmi.ptMaxSize.x = _rect.right - _rect.left;
            mmi.ptMaxSize.y = _rect.bottom - _rect.top;
            mmi.ptMaxPosition.x = _rect.left;
            mmi.ptMaxPosition.y = _rect.top;
            // Writes the changed structure back into the caller's buffer; without this, Windows
            // would keep its own maximized size.
            Marshal.StructureToPtr(mmi, lParam, true);

            //Clear the maximize style so that an auto-hidden taskbar can still be shown
            int retstyle = MaxWindowStyleType.GetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE);
            if (retstyle != 0)
            {
              MaxWindowStyleType.SetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE, retstyle & ~0x01000000);
            }

            handled = true;
            break;
        }
      }
      catch (Exception)
      {

      }

      return System.IntPtr.Zero;
    }      
    #endregion 0306 - For update ClientUI of bug1668968


  }

  #region  [AdornerForColumnHeader]
  /// <summary>
  /// Draws a small black triangle at the right end of a column header to show the sort direction.
  /// </summary>
  public class SortAdorner : Adorner
  {
    /// <summary>
    /// The ascending shape points down, the descending shape points up; both are 10 wide and 5
    /// high.
    /// </summary>
    private static Geometry _AscGeometry =
        Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");

    private static Geometry _DescGeometry =
        Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

    public ListSortDirection Direction { get; private set; }

    public SortAdorner(UIElement element, ListSortDirection dir)
        : base(element)
    {
      this.Direction = dir;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);

      // Headers narrower than 20 get no arrow, because the 15-unit offset would crowd the header
      // text.
      if (AdornedElement.RenderSize.Width < 20)
        return;

      // Places the triangle 15 from the right edge and centers it vertically. A 120 by 30 header
      // puts it at (105, 12.5).
      drawingContext.PushTransform(
        new TranslateTransform(
            AdornedElement.RenderSize.Width - 15,
            (AdornedElement.RenderSize.Height - 5) / 2));


      drawingContext.DrawGeometry(Brushes.Black, null,
        this.Direction == ListSortDirection.Ascending ? _AscGeometry : _DescGeometry);

      drawingContext.Pop();
    }
  }
  #endregion [AdornerForColumnHeader]
}

/*
 * Runs the hard-disk diagnostic behind ISeagateServiceContract. StartSeagateHDDDiag takes the
 * HardwareDiagnostic lock, animates the tray icon and blocks the screensaver and standby. It then
 * opens the progress bar and starts a SeageteTool whose events drive the handlers below.
 * Cancelling through the progress bar routes to AbortSeagateDiagnostic. The finish event undoes
 * the setup, reports the result through SeagateFinishProxy, shows a toast on success and releases
 * the lock.
 */
using System;
using SeagateToolsDriver;
using System.Runtime.InteropServices;
using AdvancedToolsAPI;
using System.ComponentModel.Composition;
using MiteVelToolkit.APIs;
using MiteVelToolkit.Localization;
using System.Threading;
using MiteVelToolkit.ProgressBar;
using AdvancedToolsBL.ServiceInterface;
using MiteVelToolkit;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.App;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;


namespace AdvancedToolsBL.HardwareDiagnostic.SeagateWcf
{
    /// <summary>
    /// Implement SeagateServiceContract
    /// </summary>
    public class SeagateTool : ISeagateServiceContract
    {
        

        

        #region Veriables.

        /// <summary>
        /// SystemParametersInfo action codes for setting and reading whether the screensaver is
        /// active.
        /// </summary>
        private const int SPI_SETSCREENSAVEACTIVE = 0x11;
        private const int SPI_GETSCREENSAVEACTIVE = 0x10;

        private SeagateTools _seagateTools = null;
        /// <summary>
        /// Set by AbortSeagateDiagnostic so that later progress and status events from the running
        /// test no longer overwrite the cancel text.
        /// </summary>
        private bool IsSeageteCancel = false;
        /// <summary>
        /// The running test, or null once it has finished or been cancelled; both the finish
        /// handler and the cancel thread clear it.
        /// </summary>
        private SeageteTool seagate = null;
        private Thread _seagateThread = null;

        [Import(typeof(ILocalizationService))]
        private ILocalizationService _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

        [Import]
        private INotification _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();

        private IProgressData _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
        private AccFunction _accFunc = new AccFunction();
        #endregion

        [DllImport("user32", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
        private static extern bool SystemParametersInfo(int uAction, bool uParam, int lpvParam, int fuWinIni);

        public event SeagateFinishEventHandle SeagateFinishEvent;
        public event ProgressbarEventHandle SetProgressbarEvent;
        public event StatusTextEventHandle SetStatusTextEvent;
        public event ShowDlgBoxEventHandle ShowDlgBoxEvent;

        /// <summary>
        /// Start seagate HDD diagnostic.
        /// </summary>
        public void StartSeagateHDDDiag(bool isShortTest)
        {
            // When another operation already holds the hardware-diagnostic lock, the request is
            // ignored and nothing starts. The lock is released in seagate_SetPresentation.
            if (AppCore.StateManager.RequestLock(this, LockType.HardwareDiagnostic))
            {
                IsSeageteCancel = false;
                AnimateSystemTrayIcons();

                // Passing true here turns the screensaver off; disableScreensaver inverts its
                // argument before calling SystemParametersInfo.
                disableScreensaver(true);
                _accFunc.disableStandbyHibernate(true);

                String title = string.Empty;
                // The short and long tests use different localized titles for the progress bar.
                title = isShortTest ? _localizationService.GetLocalizedResource(string.Empty,"08.10_Label_3a").ToString() : _localizationService.GetLocalizedResource(string.Empty, "08.10_Label_4a").ToString() ;
                string desc = _localizationService.GetLocalizedResource<String>(string.Empty, "Initializing");
                StartProgressBar(title, desc);

                seagate = null;
                seagate = new SeageteTool();
                // These handlers must be attached before InitializeSeagateTest so that no early
                // progress, status or finish event is missed.
                seagate.SetPresentation += new SeagateFinishEventHandle(seagate_SetPresentation);
                seagate.SetProgressbar += new ProgressbarEventHandle(seagate_SetProgressbar);
                seagate.SetStatusText += new StatusTextEventHandle(seagate_SetStatusText);
                seagate.ShowDlgBoxEvent += new ShowDlgBoxEventHandle(seagate_ShowDlgBoxEvent);
                // The test list must be chosen before InitializeSeagateTest runs.
                if (isShortTest)
                {
                    seagate.seaCurrentTests = seagate.shortTests;
                }
                else
                {
                    seagate.seaCurrentTests = seagate.longTests;
                }
                // After starting the test, Application.Run keeps a message loop going on this
                // thread. The restore lines below run only once that loop returns; the finish
                // handler also restores both settings itself.
                seagate.InitializeSeagateTest(isShortTest);
                ///Start hdd diagnostic
                System.Windows.Forms.Application.Run();     
                
                ///Enable the screen saver.
                disableScreensaver(false);
                _accFunc.disableStandbyHibernate(false);
            }
        }

       

        /// <summary>
        /// Abort the seagate diagnostics
        /// </summary>
        public void AbortSeagateDiagnostic()
        {
            // The flag is set first so that progress events arriving during the cancel cannot
            // replace the cancel description.
            IsSeageteCancel = true;
            String strTemp = (String)_localizationService.GetLocalizedResource(string.Empty, "08.12_Button_4");

            _progress.Description = strTemp;
            // CancelClick runs on a background thread so that the caller, usually the progress
            // bar's cancel event, is not blocked while the test stops.
            Thread _seagateCancelThread = new Thread(() =>
            {
                if (seagate != null)
                {
                    seagate.CancelClick();
                    seagate = null;
                }

            });

            _seagateCancelThread.IsBackground = true;
            _seagateCancelThread.Start();

        }

        /// <summary>
        /// true disables the screensaver and false enables it again. The change is not persisted,
        /// because the fuWinIni argument is 0.
        /// </summary>
        public void disableScreensaver(bool OnorOff)
        {
            if (OnorOff)
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, false, 0, 0);
            else
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, true, 0, 0);
        }

        #region Internal Event handling

        /// <summary>
        /// Seagate HDD Test finish event handling, which will be triggered if
        /// the test is successful or abort as user click the cancel button.
        /// </summary>
        /// <param name="status">HDD test status</param>
        public void seagate_SetPresentation(FinishStatus status, String reportFileNum)
        {
            // The finish handler restores everything StartSeagateHDDDiag changed, whether the test
            // succeeded or was cancelled.
            disableScreensaver(false);
            _accFunc.disableStandbyHibernate(false);
            seagate = null;
            RestoreSystemTrayIcon();

            // The progress bar is hidden one second later on its own thread, so the final status
            // stays visible briefly without delaying the steps below.
            Thread _endProgressThread = new Thread(() =>
            {
                Thread.Sleep(1000);
                EndProgressBar();

            });
            
            _endProgressThread.Start();


            try
            {
                // Makes up to five connection attempts to the SeagateFinishHost endpoint and
                // forwards the status and report number. Any failure is swallowed, so the toast
                // and the lock release still happen.
                VCWcf.SeagateFinishProxy proxy = new VCWcf.SeagateFinishProxy();
                if (VCWcf.SeagateFinishProxy.WaitForWcf(ref proxy))
                {
                    proxy.OnSeagateFinish(status, reportFileNum);

                    proxy.Abort();
                }
            }
            catch
            {
            }

            if (FinishStatus.Success == status)
            {
                try
                {
                    if (null != _notification)
                    {
                        string diagString = (String)_localizationService.GetLocalizedResource(string.Empty, "08.12_Button_5");
                        string reportFile = reportFileNum;
                        // The report number is left-padded to five digits; for example "42" gives
                        // "HDDReport00042.xml" and the display name "HDD Report 42". All three
                        // values are joined with spaces into the "-viewhddreport" arguments of the
                        // toast.
                        String fillname = "HDDReport" + reportFileNum.ToString().PadLeft(5, '0') + ".xml";
                        String displayname = "HDD Report " + reportFileNum;
                        string diagArguments = "-viewhddreport " + reportFile + " " + fillname + " " + displayname;
                        _notification.NotifyUserAsync(false, diagString, diagArguments, NotificationType.Information, ToastDuration.Medium, string.Empty);
                    }
                }
                catch
                {

                }
        }
        // The lock is released only while it is held, so this handler does not fail if the lock
        // was never taken or is already free.
        if (AppCore.StateManager.IsLocked(LockType.HardwareDiagnostic))
        {
            AppCore.StateManager.ReleaseLock(LockType.HardwareDiagnostic);
        }
    }

    public void seagate_SetProgressbar(double precentvalue)
    {
        if (!IsSeageteCancel)
        {
            // The cast truncates the value; 57.9 shows as 57.
            _progress.Progress = (int)precentvalue;
        }
    }

    public void seagate_SetStatusText(String statustext)
    {
        if (!IsSeageteCancel)
        {
            _progress.Description = statustext;
        }
    }

    public void seagate_ShowDlgBoxEvent(String message)
    {

    }

    public void IncreaseProgress(int progress, string desc)
    {
        _progress.Progress = progress;
        _progress.Description = desc;
    }

    public void StartProgressBar(string title, string desc)
    {
        // Polls for the progress service up to ten times, two seconds apart, if it was not
        // available when this object was created. The loop ends as soon as an instance is present.
        for (int i = 0; i < 10; i++)
        {
            if (null != _progress)
            {
                break;
            }

            _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
            Thread.Sleep(2000);
        }

        // The cancel subscription is removed again in EndProgressBar, so repeated start and end
        // pairs do not stack OnCancel handlers.
        _progress.CancelRequested += OnCancel;
        _progress.Progress = 0;
        _progress.Title = title;
        _progress.Description = desc;
        _progress.IsVisible = true;
    }

    public void EndProgressBar()
    {
        _progress.CancelRequested -= OnCancel;
        _progress.Progress = 0;
        _progress.IsVisible = false;
    }

    public void OnCancel(object sender, EventArgs eventArgs)
    {
        AbortSeagateDiagnostic();
    }
    #endregion

        #region Private method
        private void AnimateSystemTrayIcons()
        {
            //Update the tool tip text
            String strToolTip = _localizationService.GetLocalizedResource<string>(string.Empty, "14.01_TaskbarToolTip_10");
            // The tooltip is updated only when the localized text contains neither '[' nor ']'.
            // The icon animation starts in either case, cycling the ten frames continuously with
            // the interval argument 200.
            if(!strToolTip.Contains("[") && !strToolTip.Contains("]") )
            _notification.SetSystemTrayTooltipAsync(strToolTip);
            // Start animating system tray icon
            _notification.SetSytemTrayIconAnimationAsync(SystemStateIcon.SeagateTool, new object[] { "notification_working_1.ico", "notification_working_2.ico", "notification_working_3.ico", "notification_working_4.ico", "notification_working_5.ico", "notification_working_6.ico", "notification_working_7.ico", "notification_working_8.ico", "notification_working_9.ico", "notification_working_10.ico" }, 200, TrayIconAnimationBehavior.Continuous);
        } 
        #endregion

        /// <summary>
        /// Undoes AnimateSystemTrayIcons by setting the idle icon and a fixed localized tooltip.
        /// </summary>
        private void RestoreSystemTrayIcon()
        {
            //Restore the System Tray to original icons and tool tips
            _notification.SetSystemTrayIconAsync(MiteVelToolkit.SystemStateIcon.Idle);

            String strTooltip = _localizationService.GetLocalizedResource<string>(string.Empty, "01.3.3_Heading_2");
            _notification.SetSystemTrayTooltipAsync(strTooltip);
        }

    }
}

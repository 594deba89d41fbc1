/*
 * Starts the updater program either on a user's request or as an unattended background check, and
 * reports the outcome through dialogs, notifications and a history-changed message. Both entry
 * points run on a background thread and check a chain of blocking conditions first. They then open
 * the privileged admin service and pass it the updater path and command line through
 * SelfHealAdminProxy. The manual path also restores the navigation manager's plugin state on the
 * UI dispatcher when it finishes. The silent path first asks the service whether patches exist,
 * using the priority chosen by IsRunAutoSelfHeal, which reads a weekly timestamp and the
 * auto-install settings from UpdateConfigSettingMgr.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using SelfHeal;
using SelfHealAPI;
using ManageMyUpdateBL;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;
using MiteVelToolkit.UserAccessControl;
namespace SelfHealBL
{
    /// <summary>
    /// Summary description for Self Heal BL
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SelfHealAPI.ISelfHeal))]
    [Export]
    public class SelfHeal : ISelfHeal
    {
        /// <summary>
        /// Not resolved in the constructor; both launch paths fetch it from the service locator
        /// just before the first notification if the import left it null.
        /// </summary>
        [Import]
        private INotification _notification;
        [Import]
        private ILocalizationSupport _localizationSupport;
        [Import]
        private ILocalizationService _localization;
        [Import]
        private IHighPrivilegeCommonFunc _commonFunc;
        [Import]
        private ILaunchBrowser _launchBrower;
        /// <summary>
        /// Lazy import, so UserAccessControl is only created when the manual path reaches the UAC
        /// check.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl;

        /// <summary>
        /// True only while the manual path is between opening the admin service and getting the
        /// updater's exit code. It is read when a SelfHealUpdate process is found, so no dialog
        /// appears for a run this instance started itself.
        /// </summary>
        private bool _SelfhealIsRunning = false;
        /// <summary>
        /// Patch priority the silent path sends to the admin service; it stays at All until
        /// IsRunAutoSelfHeal switches it to Critical or All from the settings.
        /// </summary>
        private global::SelfHeal.Priority _pathPriority;

        public SelfHeal()
        {
            // MEF sets [Import] fields only after the constructor returns, so these checks fall
            // back to the service locator for the members used early; a later import assignment
            // replaces them.
            if (null == _localizationSupport)
                _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();

            if (null == _localization)
                _localization = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

            if (null == _commonFunc)
                this._commonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

            if (null == _launchBrower)
                this._launchBrower = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();

            _pathPriority = global::SelfHeal.Priority.All;
        }

        /// <summary>
        /// Launch Self Heal
        /// </summary>
        public void LaunchSelfHeal(INavigationManager navigationManager)
        {
            // All work runs on a background thread so the process scan, the service wait and the
            // updater run do not block the caller. UI work is sent back through the dispatcher at
            // DataBind priority.
            Thread launchThread = new Thread(() =>
            {
                // The first matching case wins: update check enabled, then audit mode, then UAC
                // disabled. Each of these only restores plugin state, the last two after an
                // information dialog.
                if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                {
                    MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                    {
                        if (navigationManager != null)
                        {
                            navigationManager.RestorePluginState();
                        }
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                else if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
                {
                    MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                    {
                        string message = GetStringResource("FeatureNotSupportedInAuditMessage");
                        string caption = GetStringResource("02.00_Logo_A");
                        // The dialog result is not used; the dialog only informs the user before
                        // plugin state is restored.
                        TaskDialogResult tResult = Utilities.ShowTaskDialog(caption, message, "", 1, TaskDialogStandardIcon.Information);

                        if (navigationManager != null)
                        {
                            navigationManager.RestorePluginState();
                        }
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                else if (_userAccessControl.Value.IsUACDisabled())
                {
                    MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                    {
                        string caption = GetStringResource("02.00_Logo_A");
                        string message = GetStringResource("NoticeForUACSetting");
                        TaskDialogResult tResult = Utilities.ShowTaskDialog(caption, message, "", 1, TaskDialogStandardIcon.Information);

                        if (navigationManager != null)
                        {
                            navigationManager.RestorePluginState();
                        }
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                else
                {
                    // Set when at least one SelfHealUpdate process already exists; true means no
                    // new updater is started and only the dialog branch below runs.
                    bool NeedLaunchSelfHealExe = false;

                    //check self heal update process is exist or not
                    Process[] procLists = Process.GetProcessesByName("SelfHealUpdate");
                    foreach (Process proc in procLists)
                    {
                        NeedLaunchSelfHealExe = true;
                    }

                    if (!NeedLaunchSelfHealExe)
                    {
                        // The connection check is skipped when an updater is already running. When
                        // it fails, plugin state is restored and the thread ends without
                        // launching.
                        if (!_launchBrower.IsConnectionAllowed(true, true))
                        {
                            MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                            {
                                if (navigationManager != null)
                                {
                                    navigationManager.RestorePluginState();
                                }
                            }), System.Windows.Threading.DispatcherPriority.DataBind);
                            return;
                        }
                    }
                    try
                    {
                        if (!NeedLaunchSelfHealExe)
                        {
                            // The command line is the mode prefix followed by the region folder;
                            // for example, a region folder of R gives manual+R.
                            var silence = "manual+";
                            //Start self heal update
                            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.ToString(), "SelfHealUpdate.exe");
                            var commandLine = silence + _localizationSupport.GetRegionFolder();
                            var workDirecotry = AppDomain.CurrentDomain.BaseDirectory.ToString();
                            bool waitExist = true;

                            //start launch process
                            bool mitevelServiceExist = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.OpenVCAdminServic();

                            if (mitevelServiceExist)
                            {
                                int exitCode = 0;
                                _SelfhealIsRunning = true;

                                SelfHealWCF.SelfHealAdminProxy proxy = new SelfHealWCF.SelfHealAdminProxy();
                                // WaitForEvent replaces proxy with its own instance and retries
                                // opening it. If it gives up, exitCode stays 0 and no notification
                                // follows.
                                if (SelfHealWCF.SelfHealAdminProxy.WaitForEvent(ref proxy))
                                {
                                    exitCode = proxy.LaunchSelfHeal(fileName, commandLine, workDirecotry, waitExist);
                                    proxy.Close();
                                }

                                // A positive exit code counts as updates installed: the
                                // history-changed message is published, a metric is logged and the
                                // user is notified with the ViewHistory action. Zero or negative
                                // codes end quietly.
                                if (exitCode > 0)
                                {
                                    if (null == _notification) //LM-153569
                                        _notification = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INotification>();
                                    PublishInstalledUpdate();

                                    MiteVelToolkit.Metrics.MetricsController.LogItem("Notification", "UpdatesInstalled");

                                    //Show notification for PELVOVAN care App
                                    string strText = GetStringResource("14.01_Notification_3");
                                    _notification.NotifyUserAsync(false, strText, "ViewHistory");
                                }
                                _SelfhealIsRunning = false;
                            }
                        }
                        else
                        {
                            // Another updater is running, so the dialog appears only if this
                            // instance is not itself in the middle of a manual run.
                            if (!_SelfhealIsRunning)
                            {
                                // Strings are looked up on the background thread and captured by
                                // the dispatcher lambda.
                                string caption = GetStringResource("02.00_Logo_A");
                                string text = GetStringResource("14.01_Notification_19");
                                MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                                {
                                    TaskDialogResult tResult = Utilities.ShowTaskDialog(caption, text, "", 1, TaskDialogStandardIcon.Information);
                                }), System.Windows.Threading.DispatcherPriority.DataBind);
                            }
                        }

                        //notify update finished.
                        MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                        {
                            if (navigationManager != null)
                            {
                                navigationManager.RestorePluginState();
                            }
                        }), System.Windows.Threading.DispatcherPriority.DataBind);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the launch sequence clears the running flag, restores
                        // plugin state and is logged at low priority. It never reaches the caller
                        // because it happens on the worker thread.
                        _SelfhealIsRunning = false;
                        MiteVelToolkit.App.AppCore.AppCore.UIDispatcher.Invoke((Action)(() =>
                        {
                            if (navigationManager != null)
                            {
                                navigationManager.RestorePluginState();
                            }
                        }), System.Windows.Threading.DispatcherPriority.DataBind);

                        ILogger logger = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();
                        logger.Log("Failed to launch Self Heal manually : " + ex.Message, Category.Exception, MiteVelToolkit.Logger.Priority.Low);
                    }
                }
            });

            // A background thread does not keep the process alive, so a launch still in progress
            // is abandoned if the application exits.
            launchThread.IsBackground = true;
            launchThread.Start();
        }

        /// <summary>
        /// Launch Self Heal In Silence Mode
        /// </summary>
        public void LaunchSelfHealInSilence()
        {
            // Returns to the caller at once like the manual path, shows no dialogs and swallows
            // every exception thrown inside the thread.
            Thread launchSilenceThread = new Thread(() =>
            {
                try
                {
                    // The empty branches end the thread without doing anything.
                    if (PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                    {
                    }
                    else if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
                    {
                    }
                    else if (((!MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.IsUserInAdminGroup()
                        && (VCCommonFunc.Instance.IsProcessExistsInActiveSession("VCAdmin") == 0))
                        || !IsRunAutoSelfHeal()
                        || !_launchBrower.IsConnectionAllowed(false, false)))
                    {
                    }
                    else
                    {
                        bool mitevelServiceExist = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.OpenVCAdminServic();

                        if (mitevelServiceExist)
                        {
                            SelfHealWCF.SelfHealAdminProxy proxy = new SelfHealWCF.SelfHealAdminProxy();

                            bool result = false;

                            if (SelfHealWCF.SelfHealAdminProxy.WaitForEvent(ref proxy))
                            {
                                // Uses the priority IsRunAutoSelfHeal just chose. A false answer,
                                // including a failed wait, ends the run before any notification.
                                result = proxy.GetPatchesByPriority((int)this._pathPriority, _localizationSupport.GetCurrentCultureName());
                            }

                            if (!result)
                                return;

                            if (null == _notification) //LM-153569
                                _notification = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<INotification>();
                            //Show notification for PELVOVAN Care update availablility
                            MiteVelToolkit.Metrics.MetricsController.LogItem("Notification", "UpdatesAvailable");

                            String strText = GetStringResource("14.01_Notification_19");
                            // The notification for key 14.01_Notification_19 is shown before the
                            // updater starts; the installed notification follows only for a
                            // positive exit code.
                            _notification.NotifyUserAsync(false, strText, "");

                            ////start launch silence process

                            var silence = "silence+";
                            ////Start self heal update
                            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.ToString(), "SelfHealUpdate.exe");
                            var commandLine = silence + _localizationSupport.GetRegionFolder();
                            var workDirecotry = AppDomain.CurrentDomain.BaseDirectory.ToString();
                            bool waitExist = true;

                            // The proxy from the patch query is reused. If its channel closed or
                            // faulted in the meantime, a fresh one is created, and WCF opens it on
                            // its first call.
                            if (ProxyIsBroken(proxy))
                            {
                                proxy = new SelfHealWCF.SelfHealAdminProxy();
                            }
                            int exitCode = proxy.LaunchSelfHeal(fileName, commandLine, workDirecotry, waitExist);
                            proxy.Close();

                            if (exitCode > 0)
                            {
                                if (_notification != null)
                                {
                                    MiteVelToolkit.Metrics.MetricsController.LogItem("Notification", "UpdatesInstalled");

                                    //Show notification for PELVOVAN care App
                                    strText = GetStringResource("14.01_Notification_3");
                                    _notification.NotifyUserAsync(false, strText, "ViewHistory");
                                }
                            }
                        }//end mitevel service exist       
                    }
                }
                catch
                {
                }
            });
            launchSilenceThread.IsBackground = true;
            launchSilenceThread.Start();
        }

        /// <summary>
        /// Starts the tray program with -selfmanualupdate only when the update check is not
        /// enabled; a failure to start is logged, not thrown.
        /// </summary>
        public void CheckMiteVelUpdateNow()
        {
            try
            {
                if (!PELVOVANUpdateCheckMgr.PELVOVANUpdateIsEnbale())
                    Process.Start("vcsystemtray.exe", "-selfmanualupdate");
            }
            catch (Exception ex)
            {
                ILogger logger = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to start VCSystemTray with Self Update manual check : " + ex.Message, Category.Exception, MiteVelToolkit.Logger.Priority.Low);
            }
        }


        #region private funcs

        /// <summary>
        /// Created and Opened count as usable; only Closed, Closing and Faulted mean a new proxy is
        /// needed.
        /// </summary>
        bool ProxyIsBroken(SelfHealWCF.SelfHealAdminProxy proxy)
        {
            return (proxy.State == System.ServiceModel.CommunicationState.Closed || proxy.State == System.ServiceModel.CommunicationState.Closing || proxy.State == System.ServiceModel.CommunicationState.Faulted);
        }

        /// <summary>
        /// Determines if should run Self Heal auto check 
        /// </summary>
        /// <returns></returns>
        private bool IsRunAutoSelfHeal()
        {
            // Returns true only when a run is due and auto-install is on. As side effects it sets
            // _pathPriority and stamps LastRunSelfheal.
            bool flag = false;

            try
            {
                if (MiteVel.Utilities.VCUtilities.AuditMode.InAudit())
                    return false;

                string value = VCCommonFunc.GetRegistryValue("LastRunSelfheal");

                // With no timestamp yet, the check is due now. The current time is written at
                // once, so the seven-day wait starts from here even if auto-install turns out to
                // be off.
                if (string.IsNullOrEmpty(value))
                {
                    flag = true;
                    DateTime myDate = DateTime.Now;
                    // Zero-padded year/month/day hour:minute:second in 24-hour form, the shape
                    // Convert.ToDateTime reads back below.
                    string timeStr = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", myDate.Year, myDate.Month, myDate.Day, myDate.Hour, myDate.Minute, myDate.Second);

                    if (_commonFunc != null)
                        _commonFunc.SetRegistryValue("LastRunSelfheal", timeStr);
                }
                else
                {
                    // Due once seven days have passed: a timestamp eight days old gives true, one
                    // six days old gives false. An unparsable value throws, and the catch returns
                    // false.
                    DateTime lastCheckTime = Convert.ToDateTime(value);
                    if (lastCheckTime.AddDays(7).CompareTo(DateTime.Now) <= 0)
                    {
                        flag = true;
                    }
                }

                if (flag)
                {
                    //update Self Heal files in configuration file
                    UpdateConfigSettingMgr updaterManager = new UpdateConfigSettingMgr();
                    SelfHealAPI.SelfHealConfigSettings updaterSetting = updaterManager.GetConfigSetting();

                    // With auto-install off the check is reported as not due and no new timestamp
                    // is written here, so the next call checks again.
                    if (!updaterSetting.AutoInstallUpdates)
                    {
                        flag = false;
                    }
                    else
                    {
                        // Critical-only narrows the patch query; otherwise all priorities are
                        // requested.
                        if (updaterSetting.AutoInstallOnlyCriticalUpdates)
                            this._pathPriority = global::SelfHeal.Priority.Critical;
                        else
                            this._pathPriority = global::SelfHeal.Priority.All;

                        // Renewing the timestamp only when a run goes ahead starts the next
                        // seven-day wait.
                        DateTime myDate = DateTime.Now;
                        string timeStr = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", myDate.Year, myDate.Month, myDate.Day, myDate.Hour, myDate.Minute, myDate.Second);
                        if (_commonFunc != null)
                            _commonFunc.SetRegistryValue("LastRunSelfheal", timeStr);
                    }
                }
            }
            catch
            { }

            // An exception leaves flag at whatever it held when the exception was thrown.
            return flag;
        }

        /// <summary>
        /// Get the literal string by key
        /// </summary>
        private string GetStringResource(string key)
        {
            // Resolved lazily because the constructor's fallback can still leave it null.
            if (null == _localization)
            {
                _localization = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            // A missing resource yields the key in brackets, so key Foo gives [Foo] and the lookup
            // never returns null.
            object fmtValue = _localization.GetLocalizedResource("SelfHealBL", key) ?? (object)String.Format("[{0}]", key);
            return fmtValue.ToString();
        }

        private void PublishInstalledUpdate()
        {
            // Publishes the arguments -historychanged and 0 to other modules through the
            // cross-module channel.
            string num = 0.ToString();
            string[] parameters = new string[]
							{
								"-historychanged",
								num
							};
            MiteVelToolkit.PubSub.CommandLineParametersXME commandLinePara = new MiteVelToolkit.PubSub.CommandLineParametersXME
            {
                CommandLineParameters = parameters
            };
            MiteVelToolkit.App.CrossModuleCommunication<MiteVelToolkit.PubSub.CommandLineParametersXME>.Publish(commandLinePara);
        }
        #endregion
    }
}

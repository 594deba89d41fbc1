/*
 * Sets up the advanced-tools module in whichever host process loads it. Initialize subscribes to
 * command-line and config-query messages, then opens the WCF hosts that suit the process type.
 * Command-line messages reach ParseCommandLine on a background thread. In the login process they
 * either remove the create-disc notification or start the chain RegistryVGNotification, then
 * CheckForCreateRDVD, which may raise it. In any process they can switch pay-as-you-go on.
 * CheckForCreateRDVD reads registry values, caches the recovery-partition result in p1State, and
 * writes popup times that GetTime reads back.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.APIs;
using MiteVelToolkit.VGNotification;
using System.Threading;
using MiteVelToolkit.Localization;
using MiteVelToolkit.PubSub;
using AdvancedToolsBL.WcfAgent;
using MiteVelToolkit.Logger;
using System.Globalization;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using AdvancedToolsBL.Wcf;
using MiteVelToolkit.WcfHelper;
using Microsoft.Win32;
using AdvancedToolsBL.HardwareDiagnostic.VCWcf;
using AdvancedToolsBL.HardwareDiagnostic.SeagateWcf;
using MiteVel.Utilities.VCUtilities;
using AdvancedToolsAPI;

namespace AdvancedToolsBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AdvancedToolsModuleInit : IModuleInit
    {
        /// <summary>
        /// Registry value names. They are read through VCCommonFunc and written through
        /// _highCommonFunc. FIRSTPOPUP and LASTPOPUP hold times in the form CheckForCreateRDVD
        /// builds.
        /// </summary>
        private const string CREATERDVD = "FullRDVDSet";
        private const string FIRSTPOPUP = "FirstCRMPopup";
        private const string LASTPOPUP = "LastCRMPopup";

        [Import]
        private INotification _notification;
        [Import(typeof(ILocalizationService))]
        private ILocalizationService _localizationService;
        /// <summary>
        /// AllowDefault lets composition succeed without an exporter, which leaves this field null.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;


        public void Initialize()
        {
            // The flags are reset before subscribing, so a message that arrives right after
            // subscription sees both publish guards cleared.
            IsInitialized = true;
            IsUninstallPublished = false;
            IsPublished = false;
            // Handled on a background thread, so ParseCommandLine may block, as
            // RemoveVGNotification does.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(this.ParseCommandLine, DispatchThread.Background);
            // Answers config queries keyed "AdvancedTools" with the pay-as-you-go flag from
            // QueryPAYGSetting.
            CrossModuleCommunication<QueryConfigSettingXME>.SubscribeForQuery("AdvancedTools", QueryPAYGSetting);

            // Each host process type opens its own WCF hosts and registers them by name. A process
            // type matching none of the three branches opens none.
            if (AppCore.HostProcess == VCHostProcess.HostProcess32Bit)
            {
                AgentToolsHost host = new AgentToolsHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("AgentTools", host);
            }
            if (AppCore.HostProcess == VCHostProcess.HostProcess64Bit)
            {
                ToolsHost host = new ToolsHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("AdvanceTool", host);
                SeagateHost host1 = new SeagateHost();
                host1.Open();
                AppCore.WcfHosts.RegisterHost("SeagateTool", host1);
            }

            if (AppCore.HostProcess == VCHostProcess.SystemProcess)
            {
                    SeagateFinishHost host = new SeagateFinishHost();
                    host.Open();
                    AppCore.WcfHosts.RegisterHost("seagateFinish", host);
            }

        }

        /// <summary>
        /// Localizes the resources
        /// </summary>
        public void ConfigureLocalization()
        {

        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Once -create_disc has been handled, later messages are ignored entirely. Parameters
            // after it in the same message are still processed, because this check sits outside
            // the loop.
            if (!this.IsPublished)
            {
                foreach (string str in xme.CommandLineParameters)
                {
                    switch (str.ToLowerInvariant())
                    {
                        case "-uninstall":
                            // Only the login process acts, and IsUninstallPublished limits the
                            // removal to at most once.
                            if (AppCore.HostProcess == VCHostProcess.LoginProcess && !IsUninstallPublished)
                            {
                                IsUninstallPublished = true;
                                RemoveVGNotification();
                            }
                            break;
                        
   
                        case "-create_disc":
                            if (AppCore.HostProcess == VCHostProcess.LoginProcess && !this.IsPublished)
                            {
                                this.IsPublished = true;
                                RegistryVGNotification();
                            }
                            break;
                        case "changeadvancesetting":
                            // Runs in any host process with no guard flag, so every matching
                            // message rewrites the setting.
                            HDDConfigSettingMgr mgr = new HDDConfigSettingMgr();
                            HDDConfigSettings settings = mgr.GetConfigSetting();
                            settings.ConnectPayAsYouGo = true; 
                            mgr.SaveConfigSetting(settings);
                        break;
                    }
                }
            }
        }

        public bool IsInitialized { get; set; }
        public bool IsUninstallPublished { get; set; }
        public bool IsPublished { get; set; }

         /// <summary>
        /// Remove VG notification.
         /// </summary>
         /// <returns></returns>
        private bool RemoveVGNotification()
        {
            // Set from the worker thread through the closure, and returned only after the polling
            // loop sees that thread end.
            bool ret = true;
            Thread th;
            th = new Thread(delegate()
            {
                VGNotification ntf = new VGNotification();
                ret = ntf.RemoveNotification("CreateDisc");
            });
            // The removal runs on its own STA background thread. The caller blocks, checking once
            // a second until the thread is no longer alive.
            th.SetApartmentState(ApartmentState.STA);
            th.IsBackground = true;
            th.Start();
            while (th.IsAlive)
            {
                Thread.Sleep(1000);
            }
            return ret;
        }

         /// <summary>
         /// Parses the registry string with en-US rules, which accept the year/month/day form
         /// written in CheckForCreateRDVD. On a missing or unparsable value it returns false and
         /// dateTime holds the current time.
         /// </summary>
         public bool GetTime(string item, out DateTime dateTime)
         {
             bool bRet = false;
             dateTime = DateTime.Now;
             string dateTimeStr = VCCommonFunc.GetRegistryValue(item);

             if(!String.IsNullOrEmpty(dateTimeStr))
             {
                 try
                 {
                     dateTime = DateTime.Parse(dateTimeStr, new System.Globalization.CultureInfo("en-US"));
                     bRet = true;
                 }
                 catch
                 {
                     bRet = false;
                 }
             }
             return bRet;
         }

        /// <summary>
        /// Unknown or NotQueried triggers a CheckWin7RecoveryPartition call. After that the field
        /// stays Valid or Invalid for the life of the instance.
        /// </summary>
        private P1State p1State = P1State.Unknown;
        /// <summary>
        /// Shows the create-recovery-media toast unless one of these cancels it: a nonzero
        /// FullRDVDSet value, an invalid recovery partition, or the popup schedule. Any exception,
        /// such as a FullRDVDSet value Convert.ToInt32 cannot convert, is swallowed and no toast is
        /// shown.
        /// </summary>
        private void CheckForCreateRDVD()
        {
            bool bCheckCRMAvailable = true;
            int iCreated = 0;
            string strValue = string.Empty;
            try
            {
                strValue = VCCommonFunc.GetRegistryValue(CREATERDVD);
                iCreated = Convert.ToInt32(strValue);
                if (iCreated != 0)
                {
                    bCheckCRMAvailable = false;
                }
                if(bCheckCRMAvailable)
                {
                    if( (P1State.NotQueried != p1State) && (P1State.Unknown != p1State) )
                    {
                        bCheckCRMAvailable = (P1State.Valid == p1State);
                    }
                    else
                    {
                        // A return of 1 is the only result treated as a valid partition.
                        if(_highCommonFunc.CheckWin7RecoveryPartition() == 1)
                        {
                            p1State = P1State.Valid;
                        }
                        else
                        {
                            p1State = P1State.Invalid;
                        }
                        bCheckCRMAvailable = (P1State.Valid == p1State);
                    }
                }
                if(bCheckCRMAvailable)
                {
                    DateTime firstPopupTME;
                    DateTime lastPopupTME;
                    bool bGotFirst = GetTime(FIRSTPOPUP, out firstPopupTME);
                    bool bGotLast = GetTime(LASTPOPUP, out lastPopupTME);

                    // The toast is suppressed once more than 42 days have passed since the first
                    // popup, or within 7 days of the last one. Example: first shown 10 days ago
                    // and last shown 8 days ago meets neither condition, so it shows again. A
                    // missing value leaves its condition false.
                    if( ( bGotFirst && (firstPopupTME.AddDays(42.0) < DateTime.Now)) || 
                        ( bGotLast && (lastPopupTME.AddDays(7.0) > DateTime.Now)) )
                    {
                        bCheckCRMAvailable = false;
                    }
                }
                if (bCheckCRMAvailable)
                {
                    if (null != _notification)
                    {
                        RemoveVGNotification();
                        string strTitle = _localizationService.GetLocalizedResource<string>("", "05.02_Tiles_6_crm");
                        // A missing detail string becomes the bracketed key, which fails the
                        // bracket test below, so an empty detail is sent.
                        string strDetail = _localizationService.GetLocalizedResource<string>("", "05.02_Details_6_CRM")
                            ?? string.Format("[{0}]", "05.02_Details_6_CRM");
                        // Detail text is used only when it contains neither bracket character.
                        if (!strDetail.Contains("[") && !strDetail.Contains("]"))
                        {
                            // Passes "-create_disc", the same string ParseCommandLine reacts to.
                            _notification.NotifyUserAsync(true, strTitle, "-create_disc", NotificationType.Default, ToastDuration.Long, strDetail);
                        }
                        else
                        {
                            _notification.NotifyUserAsync(true, strTitle, "-create_disc", NotificationType.Default, ToastDuration.Long, "");
                        }
                        DateTime now = DateTime.Now;
                        // Builds year/month/day hour:minute:second with two-digit fields after the
                        // year, the form GetTime parses back.
                        string dtStr = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                            now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                        // FIRSTPOPUP is written only when absent, so the 42-day window counts from
                        // the first toast. LASTPOPUP is updated on every toast.
                        if (!VCCommonFunc.IsRegistryValueExistent(FIRSTPOPUP))
                        {
                            _highCommonFunc.SetRegistryValue(FIRSTPOPUP, dtStr);
                        }
                        _highCommonFunc.SetRegistryValue(LASTPOPUP, dtStr);

                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Registry VG notification.
        /// </summary>
        private void RegistryVGNotification()
        {
            
            try
            {
                OperatingSystem osVer = Environment.OSVersion;
                // Rebuilt from major, minor and build only. For example, 6.1.7601 compares greater
                // than 6.1 because the missing build in "6.1" ranks lower, so the check passes.
                Version actualVer = new Version(osVer.Version.Major.ToString() + "." + osVer.Version.Minor.ToString() + "." + osVer.Version.Build.ToString());
                Version compareVer = new Version("6.1");
                if (actualVer >= compareVer)
                {
                    {
                        // Skipped in audit mode and when IsVA8Uupgrade reports true.
                        if (!AuditMode.InAudit())
                        {
                            if (!VCCommonFunc.IsVA8Uupgrade())
                            {
                                CheckForCreateRDVD();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Gets pay as you use settings.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private object QueryPAYGSetting(QueryConfigSettingXME config)
        {
            // Reads the stored ConnectPayAsYouGo flag on every query and returns it boxed as the
            // reply.
            HDDConfigSettingMgr mgr = new HDDConfigSettingMgr();
            if (mgr.GetConfigSetting().ConnectPayAsYouGo)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

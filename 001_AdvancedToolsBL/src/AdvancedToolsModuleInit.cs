/*
 * Acts as a shared MEF-exported module initializer that wires command-line handling, a settings
 * query and WCF hosts into the application. Initialize subscribes ParseCommandLine and
 * RunReinstall to every command-line event and opens the WCF hosts that match the current host
 * process. In the Service process, "-create_disc" walks a chain of registry, recovery-partition
 * and timing checks before raising a "create recovery disc" toast, and "-uninstall" removes that
 * notification. The flags IsPublished and IsUninstallPublished make each of those actions run once
 * per instance. The instance also caches the recovery-partition result in p1State.
 */
#region Using
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using AdvancedToolsBL.Utility;
using Microsoft.Win32;
using System.Threading;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.APIs;
using MiteVelToolkit.VGNotification;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using System.Xml.Serialization;
using System.Management;
using MiteVelToolkit.Localization;
using AdvancedToolsAPI;
using MiteVel.Utilities.VCUtilities;
#endregion

namespace AdvancedToolsBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AdvancedToolsModuleInit : IModuleInit
    {
        #region Consts, Fields, Properties

        /// <summary>
        /// Registry value names: a non-zero CREATERDVD suppresses the popup, while the two popup
        /// names hold the first and last display times.
        /// </summary>
        const string CREATERDVD = "FullRDVDSet";
        const string FIRSTPOPUP = "FirstCRMPopup";
        const string LASTPOPUP = "LastCRMPopup";

        /// <summary>
        /// Caches the recovery-partition check; it stays NotQueried/Unknown until the first check,
        /// then holds Valid or Invalid for this instance.
        /// </summary>
        private P1State p1State = P1State.Unknown;
        
        [Import]
        INotification _notification = null;

        [Import]
        IREAD _read;

        [Import(typeof(ILocalizationService))]
        private ILocalizationService _localizationService = null;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;
        
        private bool isInitialized;
        /// <summary>
        /// Flag is initialized commands
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            set { isInitialized = value; }
        }

        private bool isUninstallPublished;
        /// <summary>
        /// Flag is run uninstall command
        /// </summary>
        public bool IsUninstallPublished
        {
            get { return isUninstallPublished; }
            set { isUninstallPublished = value; }
        }

        private bool isPublished;
        /// <summary>
        /// Flag is published for run command
        /// </summary>
        public bool IsPublished
        {
            get { return isPublished; }
            set { isPublished = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Implement of initial
        /// </summary>
        public void Initialize()
        {
            // Resetting the flags here re-enables the one-shot "-uninstall" and "-create_disc"
            // handling.
            IsInitialized = true;
            IsUninstallPublished = false;
            IsPublished = false;
            
            // Two independent subscribers to the same event, so every command line is seen by both
            // ParseCommandLine and RunReinstall.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(
                this.ParseCommandLine);

            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(
                this.RunReinstall);

            // Answers "AdvancedTools" config queries with the pay-as-you-go flag.
            CrossModuleCommunication<QueryConfigSettingXME>.SubscribeForQuery("AdvancedTools", this.QueryPAYGSetting);

            // The host-process checks compare one value, so at most one branch opens hosts; the
            // Service process opens none here.
            if (AppCore.HostProcess == VCHostProcess.Agent)
            {
                WcfAgent.AgentToolsHost host = new WcfAgent.AgentToolsHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("AgentTools", host);
            }

            if (AppCore.HostProcess == VCHostProcess.CommonSerive)
            {
                Wcf.ToolsHost host = new Wcf.ToolsHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("AdvanceTool", host);

                // open WCF for seagate tool
                HardwareDiagnostic.SeagateWcf.SeagateHost seagateHost = new HardwareDiagnostic.SeagateWcf.SeagateHost();
                seagateHost.Open();
                AppCore.WcfHosts.RegisterHost("SeagateTool", seagateHost);
            }

            if (AppCore.HostProcess == VCHostProcess.Main)
            {
                HardwareDiagnostic.VCWcf.SeagateFinishHost vcToolsFinishHost = new HardwareDiagnostic.VCWcf.SeagateFinishHost();
                vcToolsFinishHost.Open();
                AppCore.WcfHosts.RegisterHost("seagateFinish", vcToolsFinishHost);
            }
        }

        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// Parse command and dispatch 
        /// </summary>
        /// <param name="xme">Xcross Module Event</param>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Once "-create_disc" has been handled, every later command line is ignored here,
            // including "-uninstall" and "changeadvancesetting".
            if (!this.IsPublished)
            {
                string[] args = xme.CommandLineParameters;
                foreach (string arg in args)
                {
                    // Matching is case-insensitive here, unlike RunReinstall.
                    switch (arg.ToLowerInvariant())
                    {
                        case "-uninstall":
                            if (AppCore.HostProcess == VCHostProcess.Service && !this.IsUninstallPublished)
                            {
                                this.IsUninstallPublished = true;
                                this.RemoveVGNotification();
                            }
                            break;
                        case "-create_disc":
                            if (AppCore.HostProcess == VCHostProcess.Service && !this.IsPublished)
                            {
                                this.IsPublished = true;
                                this.RegistryVGNotification();
                            }
                            break;
                        // Unlike the other two cases, this one runs in any host process and only
                        // ever sets the flag to true.
                        case "changeadvancesetting":
                            HDDConfigSettingMgr configSettingMgr = new HDDConfigSettingMgr();
                            HDDConfigSettings config = configSettingMgr.GetConfigSetting();
                            config.ConnectPayAsYouGo = true;
                            configSettingMgr.SaveConfigSetting(config);
                            break;
                    }
                }
            }
        }
        private void RunReinstall(CommandLineParametersXME xme)
        {
            string[] args = xme.CommandLineParameters;
            foreach (string arg in args)
            {
                // Case-sensitive: only the exact text "Reinstall" launches.
                switch (arg)
                {
                    case "Reinstall":

                        // Falls back to resolving IREAD from the application service when the
                        // import left the field null.
                        if (null == _read)
                        {
                            _read = AppCore.ApplicationService.GetInstanceOf<IREAD>();
                        }
                        _read.LaunchREAD();
                        break;
                }
            }
        }
        /// <summary>
        /// Get time to string
        /// </summary>
        /// <param name="item">key</param>
        /// <param name="dateTime">output value</param>
        /// <returns>Result</returns>
        public bool GetTime(string item, out DateTime dateTime)
        {
           
            bool ret = false;
            // On a missing or unparseable value the result is false and dateTime is left at the
            // current time.
            dateTime = DateTime.Now;
            string val = VCCommonFunc.GetRegistryValue(item);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    // Parsed with en-US culture, which reads the "2010/01/28 14:27:32" form
                    // written by CheckForCreateRDVD regardless of the machine culture.
                    dateTime = DateTime.Parse(val, new CultureInfo("en-US"));
                    ret = true;
                }
                catch
                {
                    ret = false;
                }
            }
            return ret;
        }

        private void CheckForCreateRDVD()
        {
         
            bool rdvdCondition = true;
            int iFullRDVDCondition = 0;
            string sFullRDVDCondition = string.Empty;


            try
            {
                sFullRDVDCondition = VCCommonFunc.GetVCRRegistryValue(CREATERDVD);
                // Text that is not an integer throws, and the outer catch then drops the whole
                // check, so no popup appears.
                iFullRDVDCondition = Convert.ToInt32(sFullRDVDCondition);
                

                //Check if Full RDVD exists
                if (iFullRDVDCondition != 0)
                {
                    rdvdCondition = false;
                }

                if (rdvdCondition)
                {
                    //Check if P1 recovery set exists
                    if ((this.p1State != P1State.NotQueried) && (this.p1State != P1State.Unknown))
                    {
                        rdvdCondition = this.p1State == P1State.Valid;
                    }
                    else
                    {
                        // The partition check runs at most once per instance. A return of exactly
                        // 1 counts as Valid, and any other value counts as Invalid. A null
                        // _highCommonFunc throws into the outer catch.
                        if (this._highCommonFunc.CheckWin7RecoveryPartition() == 1)
                        {
                            this.p1State = P1State.Valid;
                        }
                        else
                        {
                            this.p1State = P1State.Invalid;
                        }
                        rdvdCondition = this.p1State == P1State.Valid;
                    }
                }

                // If Rdvd is not there then check for popup should be displayed or not....
                if (rdvdCondition)
                {
                    DateTime dt1;
                    DateTime dt2;
                    bool bRet1 = GetTime(FIRSTPOPUP, out dt1);
                    bool bRet2 = GetTime(LASTPOPUP, out dt2);

                    // The notification popup is displayed only while 42 days have not passed since the first time it was
                    // displayed, and only if 7 days have passed since the last time it was displayed...
                    if ((LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.Crm) 
                        && (!bRet1 || !(dt1.AddDays(42) < DateTime.Now))
                        && (!bRet2 || !(dt2.AddDays(7) > DateTime.Now)))==false)
                    {
                        rdvdCondition = false;
                    }
                }

                if (rdvdCondition)
                {
                    if (null != _notification)
                    {
                        // Clears any existing CreateDisc notification before posting a new one;
                        // this call blocks until removal finishes.
                        RemoveVGNotification();

                        string title = (string)this._localizationService.GetLocalizedResource("", "05.02_Tiles_6_crm");
                        // A missing resource falls back to the bracketed key, so any bracket in
                        // the text marks it as unresolved.
                        string details = $"{this._localizationService.GetLocalizedResource("", "05.02_Details_6_CRM") ?? $"[05.02_Details_6_CRM]"}";

                        // If either bracket is present, the toast is sent with empty details
                        // rather than showing the raw key.
                        if (details.Contains("[") == false && details.Contains("]") == false)
                        {
                            // "-create_disc" is passed as the toast argument alongside the
                            // localized title.
                            this._notification.NotifyUserAsync(true, title, "-create_disc", NotificationType.OnTime, ToastDuration.Long, details);
                        }
                        else
                        {
                            this._notification.NotifyUserAsync(true, title, "-create_disc", NotificationType.OnTime, ToastDuration.Long, "");
                        }

                        DateTime dt = DateTime.Now;
                        // Create a string in the format of 2010/01/28 14:27:32 for the current date time....
                        string sDT = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                            dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

                        // If first time, save the datetime as first time....
                        if (VCCommonFunc.IsRegistryValueExistent(FIRSTPOPUP) == false)
                        {
                            // The first-popup time is written once and never overwritten here, so
                            // the 42-day window is anchored to the first display.
                            this._highCommonFunc.SetRegistryValue(FIRSTPOPUP, sDT);
                        }

                        // Always save the last displayed time....
                        this._highCommonFunc.SetRegistryValue(LASTPOPUP, sDT);

                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Create Full/P1 recovery disc
        /// </summary>
        private void RegistryVGNotification()
        {
            try
            {
                #region Is Win7?
                // Rebuilds major.minor.build and compares against 6.1, so for example 6.1.7601 and
                // any later version pass while 6.0 does not.
                OperatingSystem osInfo = Environment.OSVersion;
                Version win7 = new Version(osInfo.Version.Major.ToString()
                    + "."
                    + osInfo.Version.Minor.ToString()
                    + "."
                    + osInfo.Version.Build.ToString());
                if (win7 >= new Version("6.1")
                    && !AuditMode.InAudit()
                    && !VCCommonFunc.IsVA8Uupgrade())
                {
                    //check if we need to put up the "create rdvd set" Popup
                    CheckForCreateRDVD();
                }
                #endregion
            }
            catch
            {
            }
        }
        #endregion

        private bool RemoveVGNotification()
        {
            bool ret = true;
            // Removal runs on a dedicated STA thread, which UI-style components generally require.
            Thread t = new Thread( delegate()
            {
                VGNotification nControl = new VGNotification();
                ret = nControl.RemoveNotification("CreateDisc");
            });

            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            // Polls once a second until the worker ends, so the caller blocks for at least the
            // removal time, rounded up to whole seconds; ret is only read after the thread has
            // exited.
            while (t.IsAlive)
            {
                Thread.Sleep(1000);
            }
            return ret;
        }


        private object QueryPAYGSetting(QueryConfigSettingXME config)
        {
            // Reads the current settings on each query; the boxed bool is the query's answer.
            HDDConfigSettingMgr configSettingMgr = new HDDConfigSettingMgr();
            HDDConfigSettings configSetting = configSettingMgr.GetConfigSetting();
            return configSetting.ConnectPayAsYouGo;
        }

    }
}

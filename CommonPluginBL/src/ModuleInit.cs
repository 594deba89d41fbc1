/*
 * Sets up the common plugin according to which host process loads it. The HPC and TALNENIA hosts
 * open and register their WCF service hosts. The unrestricted UI host subscribes to cross-module
 * messages that drive battery collection and records first-boot and first-manual-update values in
 * the registry. The restricted UI host registers a performance service on a background thread.
 * Both battery handlers feed one shared BattInfoCollect, and each registry recorder writes only
 * when its value is missing, so later starts keep the first recorded values.
 */
using System;
using System.Linq;
using MiteVelToolkit;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.App;
using System.Threading;
using System.ComponentModel.Composition;
using MiteVelToolkit.StateManager;
using CommonPluginBL.WCF;
using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.PubSub;
using CommonPluginBL.TalneniaCommonWcf;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.AuditMode;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.APIs;
namespace CommonPluginBL
{
    /// <summary>
    /// Module Initialization
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        /// <summary>
        /// Shared by the timer and assist handlers so the collection flag set by an assist press is
        /// seen by the next timer run.
        /// </summary>
        BattInfoCollect _coll = new BattInfoCollect();
        object _thisLock = new object();

        #region IModuleInit Members
        /// <summary>
        /// Initializes the Module
        /// </summary>
        public void Initialize()
        {
            // Set before any host setup, so the module reports initialized even if a later step
            // throws.
            IsInitialized = true;

            if (AppCore.HostProcess == VCHostProcess.HPC)
            {
                HighPrivilegeCommonFuncHost m_CommonFunchost = new HighPrivilegeCommonFuncHost();
                m_CommonFunchost.Open();
                AppCore.WcfHosts.RegisterHost("HighPrivilegeCommonFunc", m_CommonFunchost);
            }
            
            if (AppCore.HostProcess == VCHostProcess.TALNENIA)
            {
                TalneniaCommonHost talneniaCommonhost = new TalneniaCommonHost();
                talneniaCommonhost.Open();
                AppCore.WcfHosts.RegisterHost("TalneniaCommon", talneniaCommonhost);
                AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered TalneniaCommon", Category.Debug, Priority.High);
            }

            if (AppCore.HostProcess == VCHostProcess.UCUnRestricted)
            {
                //for quick check battery information from timer
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLineforTimer, DispatchThread.TPL);
                //for quick check battery information after F-Btn
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(ParseCommandLineforAssist, DispatchThread.TPL);

                #region VCPIF-18639 - Measure the time between the first boot and the initial update (M#194)
                // Both timing records are skipped when no audit-mode service is resolved or the
                // machine is in audit mode.
                IAuditMode audit = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                if (audit != null && !audit.IsInAuditMode())
                {
                    // First-boot time is recorded first; the update values are written only on a
                    // preinstalled image that has a manual version.
                    SetFirstBootTime();
                    IManualUpdateManager updater = AppCore.ApplicationService.GetInstanceOf<IManualUpdateManager>();
                    if (updater != null && updater.IsPreinstall() && updater.IsManualVersionExist())
                    {
                        SetFirstManualUpdateTime();
                        SetFirstManualUpdateResult();
                    }
                }
                #endregion
            }
            
            if (AppCore.HostProcess == VCHostProcess.UCRestricted)
            {
                // Registration runs on a background thread, so Initialize returns at once and the
                // thread does not keep the process alive; any exception it throws is swallowed.
                new Thread(() =>
                {
                    try
                    {
                        HighPrivilegeCommonFunc hpc = new HighPrivilegeCommonFunc();
                        hpc.RegisterPerfService();
                    }
                    catch {}
                }) { IsBackground = true }.Start();
            }

        }

        #region for quick check battery information from timer
        void ParseCommandLineforTimer(CommandLineParametersXME xme)
        {
            // Each parameter is compared case-insensitively, so "-BattInfoCollect" also matches. A
            // flag given twice triggers two timer collections, and other parameters are ignored.
            foreach (string str in xme.CommandLineParameters)
            {
                switch (str.ToLowerInvariant())
                {
                    case "-battinfocollect":
                        _coll.CollectBattInfoforTimer();
                        break;
                }
            }
        }
        #endregion

        #region for quick check battery information after F-Btn
        void ParseCommandLineforAssist(CrossPluginCommandXME xme)
        {
            // The command is matched exactly and case-sensitively; any other cross-plugin command
            // is ignored.
            switch (xme.Command)
            {
                case "MiteVelNavigation":
                    // Serializes assist commands arriving on separate tasks so the flag check and
                    // update inside CollectBattInfoforAssistBtn are not interleaved.
                    lock (_thisLock)
                    {
                        _coll.CollectBattInfoforAssistBtn();
                    }
                    break;
                default:
                    break;
            }

        }
        #endregion

        /// <summary>
        /// Configures the Localization
        /// </summary>
        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// Whether the module is initialized
        /// </summary>
        public bool IsInitialized
        {
            get;
            set;
        }
        #endregion

        #region for VCPIF-18639 - Measure the time between the first boot and the initial update (M#194)
        /// <summary>
        /// Returns true only when the FirstBoot registry value exists and parses under en-US rules.
        /// Otherwise it returns false with dateTime left at the current local time, which the
        /// caller then writes as the first-boot time.
        /// </summary>
        private bool GetFirstBootTime(out DateTime dateTime)
        {
            bool returnValue = false;
            dateTime = DateTime.Now;
            string Value = string.Empty;
            try
            {
                // A read failure is treated like a missing value, leaving Value empty.
                Value = VCCommonFunc.GetRegistryValue("FirstBoot");
            }
            catch { }
            if (!string.IsNullOrEmpty(Value))
            {
                try
                {
                    dateTime = DateTime.Parse(Value, new System.Globalization.CultureInfo("en-US"));
                    returnValue = true;
                }
                catch (ArgumentNullException)
                {
                    returnValue = false;
                }
                catch (FormatException)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Writes FirstBoot only when no readable value exists, so the time from the first such
        /// start stays fixed on later starts; all exceptions are swallowed.
        /// </summary>
        private void SetFirstBootTime()
        {
            try
            {
                DateTime dateTime;
                //get FirstBoot time form registry 
                bool exists = GetFirstBootTime(out dateTime);

                if (!exists)
                {
                    try
                    {
                        // Raised only on a start that finds no readable FirstBoot value.
                        VCCommonFunc.Instance.FirstBootFlag = true;
                        // Builds a year-first, 24-hour stamp with zero-padded fields from the
                        // current time; for example, month 4, day 3, 9:05:07 gives "<year>/04/03
                        // 09:05:07".
                        string boot = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                        IHighPrivilegeCommonFunc proxy = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        // The value is written through the high-privilege service proxy; if none
                        // is resolved, nothing is stored and the next start tries again.
                        if (proxy != null)
                        {
                            proxy.SetRegistryValue("FirstBoot", boot);
                        }
                    }                    
		            catch {}
                }
            }            
		    catch {}
        }

        /// <summary>
        /// Same read-and-parse rules as GetFirstBootTime, applied to the LastManualUpdate value.
        /// </summary>
        private bool GetFirstUpdateTime(out DateTime dateTime)
        {
            bool returnValue = false;
            dateTime = DateTime.Now;
            string Value = string.Empty;
            try
            {
                Value = VCCommonFunc.GetRegistryValue("LastManualUpdate");
            }
            catch { }
            if (!string.IsNullOrEmpty(Value))
            {
                try
                {
                    dateTime = DateTime.Parse(Value, new System.Globalization.CultureInfo("en-US"));
                    returnValue = true;
                }
                catch (ArgumentNullException)
                {
                    returnValue = false;
                }
                catch (FormatException)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Stores the current time as LastManualUpdate only when that value is missing or
        /// unparsable, in the same stamp format as FirstBoot.
        /// </summary>
        private void SetFirstManualUpdateTime()
        {
            try
            {
                DateTime dateTime;
                //get LastManualUpdate  form registry 
                bool exists = GetFirstUpdateTime(out dateTime);

                if (!exists)
                {
                    try
                    {
                        string up = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                        IHighPrivilegeCommonFunc proxy = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        if (proxy != null)
                        {
                            proxy.SetRegistryValue("LastManualUpdate", up);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true when LastManualUpdateResult reads as a non-empty string; a read failure
        /// leaves result empty and returns false.
        /// </summary>
        private bool GetFirstUpdateResult(out string result)
        {
            bool returnValue = false;
            result = string.Empty;
            try
            {
                result = VCCommonFunc.GetRegistryValue("LastManualUpdateResult");
                if (!string.IsNullOrEmpty(result))
                {
                    returnValue = true;
                }
            }
            catch {}
            return returnValue;
        }

        /// <summary>
        /// Seeds LastManualUpdateResult with "0" when the value is missing or empty; an existing
        /// result is left untouched.
        /// </summary>
        private void SetFirstManualUpdateResult()
        {
            try
            {
                string res = string.Empty;
                int upResult = 0;
                //get LastManualUpdateResult form registry 
                bool exists = GetFirstUpdateResult(out res);

                if (!exists)
                {
                    try
                    {
                        IHighPrivilegeCommonFunc proxy = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        if (proxy != null)
                        {
                            proxy.SetRegistryValue("LastManualUpdateResult", upResult.ToString());
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        #endregion
    }
}

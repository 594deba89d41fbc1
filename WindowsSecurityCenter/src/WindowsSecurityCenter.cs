/*
 * Runs a set of health checks on a Windows PC and reports each one as an integer status plus four
 * display strings: a localized name, a localized description, a program to launch and its
 * arguments. GetWSCFor sends a TestItemEnum value to one Check method. Each check writes its
 * strings through ref parameters and fills the name and launch command in a finally block, so they
 * are set even after an error. It returns GOOD, NOTMONITORED, POOR or SNOOZE, or one of a few
 * extra codes. The data comes from the Windows Security Center API, WMI, the Windows Update Agent,
 * the registry, the file system and helper libraries, and all localized text comes from the
 * _vccomm resource reader. Recovery-disc visibility is decided by static helpers that cache the
 * recovery partition state for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using MiteVel.Utilities.VCUtilities;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;


using VU5Update;
using WUApiLib;

namespace WindowsSecurityCenter
{
    public class WindowsSecurityCenter
    {
        /// <summary>
        /// Each member except TOTALTEST is a single bit, and the first six bits equal the provider
        /// values the Security Center checks pass to WscGetSecurityProviderHealth (1, 2, 4, 8, 16,
        /// 32). Those checks pass the numbers as literals, not from this enum.
        /// </summary>
        public enum TestItemEnum
        {
            FIREWALL = 0x000001,
            AUTOUPDATE_SETTINGS = 0x000002,
            ANTIVIRUS = 0x000004,
            ANTISPYWARE = 0x000008,
            INTERNET_SETTINGS = 0x000010,
            USER_ACCOUNT_CONTROL = 0x000020,
            WINDOWS_UPDATE = 0x000040,
            RESTORE_POINT = 0x000080,
            BACKUP = 0x000100,
            PELVOVAN_UPDATE = 0x000200,
            DEVICE_MANAGER = 0x000400,
            INTERNET_CONNECTION = 0x000800,
            SELF_HEAL = 0x001000,
            CREATE_RDVD = 0x002000,

            /// <summary>
            /// This is the count of test items above (14), not a flag. GetWSCFor, GetWSCKey and
            /// GetWSCName match no branch for it, so they return GOOD or an empty string.
            /// </summary>
            TOTALTEST = 14
        };
        /// <summary>
        /// These four values are the health values WscGetSecurityProviderHealth reports. The checks
        /// reuse them as their own result codes even when the data does not come from the Security
        /// Center.
        /// </summary>
        private const int GOOD = 0;
        private const int NOTMONITORED = 1;
        private const int POOR = 2;
        private const int SNOOZE = 3;
        /// <summary>
        /// Several checks return this instead of NOTMONITORED. That keeps a not-monitored or
        /// unverifiable result apart from the raw health values 0 to 3.
        /// </summary>
        private const int NOTMONITOREDINREPORT = 101;

        /// <summary>
        /// The values are distinct bits, but Win7RecPartition holds only one at a time, and Unknown
        /// also means that the partition has not been probed yet.
        /// </summary>
        public enum Win7RecoveryPartition
        {
            Present = 1,
            NonPresent = 2,
            PresentNonWin7 = 4,
            Unknown = 8
        };

        /// <summary>
        /// SetVCIItems combines these as bit flags, and checkRDVDWin7 tests only the showCreateDVD
        /// bit of the result.
        /// </summary>
        public enum VCITab
        {
            uninitialized = 0x01,
            none = 0x02,
            showLaunchVRC = 0x04,
            showReinstallAppDriver = 0x08,
            showCreateDVD = 0x10,
            showBootToPe = 0x20
        };


        // The following variables used to set Log Level of PELVOVAN Recovery Crafter */
        private const string LOGGING_LEVEL = "LoggingLevel";
        /// <summary>
        /// VCIEnableLog reads the registry value with this name. The four strings below are the
        /// exact, case-sensitive values it maps to recovery-media log levels.
        /// </summary>
        const string REGISTRYVALUE_LOGGINGLEVEL = "LoggingLevel";
        const string LOGGINGLEVEL_DEBUG = "Debug";
        const string LOGGINGLEVEL_INFO = "Info";
        const string LOGGINGLEVEL_WARNING = "Warning";
        const string LOGGINGLEVEL_ERROR = "Error";

        /// <summary>
        /// Because this field is static, all instances share the partition state. Once
        /// CheckWin7RecoveryPartition moves it off Unknown, it is not probed again in this process.
        /// </summary>
        static Win7RecoveryPartition Win7RecPartition = Win7RecoveryPartition.Unknown;

        /// <summary>
        /// This is created with each instance. Its IfVU5Available flag decides whether the update
        /// item gets a name and runs its check, and CheckPelvovanUpdate uses it for the update
        /// query and the launch path.
        /// </summary>
        VU5Update.PELVOVANUpdate m_VCUpdate = new VU5Update.PELVOVANUpdate();
        /// <summary>
        /// This starts as the shared singleton. SetLanguage replaces it with a new reader, and
        /// every later ReadResourceValue call in this object uses that reader.
        /// </summary>
        VCCommonFunc _vccomm = VCCommonFunc.Instance;

        /// <summary>
        /// The first argument selects a provider and the second receives its health. Callers start
        /// the second at GOOD, so GOOD is the result if the call does not write it.
        /// </summary>
        [DllImport("wscapi.dll")]
        public static extern int WscGetSecurityProviderHealth(int x, ref int y);

        /// <summary>
        /// Returns true when the system reports a connection. The flags written to Description are
        /// not read by this class, and 0 is passed as the reserved argument.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// CheckWindowsBackup compares this native helper's result with 1. Any other value makes
        /// that check ignore the registry timestamp.
        /// </summary>
        [DllImport("TaskScheduler.dll")]
        static extern int GetAutomaticBackupStatus();






        public WindowsSecurityCenter()
        {

        }
        public void SetLanguage(string languagePath, string cultureFolder)
        {
            // Builds a reader bound to languagePath and then sets its culture folder. Text read by
            // this instance after this call comes from that reader.
            _vccomm = new VCCommonFunc(languagePath, false);
            _vccomm.CultureFolder = cultureFolder;
        }
        /// <summary>
        /// Compares testItem with each member in turn, so at most one check runs. A value that
        /// matches no single member, such as TOTALTEST or two flags ORed together, returns GOOD and
        /// leaves all four strings as the caller passed them.
        /// </summary>
        public int GetWSCFor(TestItemEnum testItem, ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int result = GOOD;
            if (TestItemEnum.FIREWALL == testItem)
            {
                result = CheckFireWall(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.AUTOUPDATE_SETTINGS == testItem)
            {
                result = CheckAutoUpdateSetting(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.ANTIVIRUS == testItem)
            {
                result = CheckAntiVirus(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.ANTISPYWARE == testItem)
            {
                result = CheckAntiSpyware(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.INTERNET_SETTINGS == testItem)
            {
                result = CheckInternetSecuritySetting(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.USER_ACCOUNT_CONTROL == testItem)
            {
                result = CheckUserAccountSettings(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.WINDOWS_UPDATE == testItem)
            {
                result = CheckWindowsUpdate(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.RESTORE_POINT == testItem)
            {
                result = CheckRestorePoint(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.BACKUP == testItem)
            {
                result = CheckWindowsBackup(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.PELVOVAN_UPDATE == testItem)
            {
                // When the update component is not available, this item returns GOOD with
                // untouched strings. This matches the empty name GetWSCName returns for it in the
                // same case.
                if (m_VCUpdate.IfVU5Available)
                {
                    result = CheckPelvovanUpdate(ref testName, ref testDescription, ref testCommand, ref testArg);
                }
            }
            else if (TestItemEnum.DEVICE_MANAGER == testItem)
            {
                result = CheckDeviceManager(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.INTERNET_CONNECTION == testItem)
            {
                result = IsConnectedToInternet(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.SELF_HEAL == testItem)
            {
                result = checkSelfHeal(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else if (TestItemEnum.CREATE_RDVD == testItem)
            {
                result = checkRDVD(ref testName, ref testDescription, ref testCommand, ref testArg);
            }

            return result;
        }

        public string GetWSCName(int testItem)
        {
            // The cast does no range check. An int that is not a member falls through every branch
            // of the enum overload and yields an empty string.
            return this.GetWSCName((TestItemEnum)testItem);
        }

        /// <summary>
        /// Returns a fixed, untranslated key for each item. Most keys equal the resource keys
        /// GetWSCName reads; SELF_HEAL and CREATE_RDVD differ, since GetWSCName reads SelfHealName
        /// and CreateRDVDName. The PELVOVAN_UPDATE key is returned whether or not the update
        /// component is available.
        /// </summary>
        public string GetWSCKey(int testItem)
        {
            TestItemEnum wscItem = (TestItemEnum)testItem;
            string wscKey = String.Empty;

            if (TestItemEnum.FIREWALL == wscItem)
            {
                wscKey = "Firewall";
            }
            else if (TestItemEnum.AUTOUPDATE_SETTINGS == wscItem)
            {
                wscKey = "WindowsAutomaticUpdatesettings";
            }
            else if (TestItemEnum.ANTIVIRUS == wscItem)
            {
                wscKey = "Antivirus";
            }
            else if (TestItemEnum.ANTISPYWARE == wscItem)
            {
                wscKey = "Antispyware";
            }
            else if (TestItemEnum.INTERNET_SETTINGS == wscItem)
            {
                wscKey = "InternetSecuritySettings";
            }
            else if (TestItemEnum.USER_ACCOUNT_CONTROL == wscItem)
            {
                wscKey = "UserAccountControlsettings";
            }
            else if (TestItemEnum.WINDOWS_UPDATE == wscItem)
            {
                wscKey = "WindowsUpdate";
            }
            else if (TestItemEnum.RESTORE_POINT == wscItem)
            {
                wscKey = "WindowsRestorePoint";
            }
            else if (TestItemEnum.BACKUP == wscItem)
            {
                wscKey = "WindowsBackup";
            }
            else if (TestItemEnum.PELVOVAN_UPDATE == wscItem)
            {
                wscKey = "PELVOVANUpdate";
            }
            else if (TestItemEnum.DEVICE_MANAGER == wscItem)
            {
                wscKey = "DeviceManager";
            }
            else if (TestItemEnum.INTERNET_CONNECTION == wscItem)
            {
                wscKey = "InternetConnectivity";
            }
            else if (TestItemEnum.SELF_HEAL == wscItem)
            {
                wscKey = "SelfHeal";
            }
            else if (TestItemEnum.CREATE_RDVD == wscItem)
            {
                wscKey = "CreateRecoveryDiscs";
            }
            return wscKey;
        }

        /// <summary>
        /// Returns the localized display name, using the same resource keys the checks put into
        /// testName. BACKUP is the exception, because its check renames itself to BackupFiles or
        /// MyMemoryCenter. An unmatched value returns an empty string.
        /// </summary>
        public string GetWSCName(TestItemEnum testItem)
        {
            string wscName = String.Empty;

            if (TestItemEnum.FIREWALL == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"Firewall");
            }
            else if (TestItemEnum.AUTOUPDATE_SETTINGS == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsAutomaticUpdatesettings");
            }
            else if (TestItemEnum.ANTIVIRUS == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"Antivirus");
            }
            else if (TestItemEnum.ANTISPYWARE == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"Antispyware");
            }
            else if (TestItemEnum.INTERNET_SETTINGS == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetSecuritySettings");
            }
            else if (TestItemEnum.USER_ACCOUNT_CONTROL == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"UserAccountControlsettings");
            }
            else if (TestItemEnum.WINDOWS_UPDATE == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsUpdate");
            }
            else if (TestItemEnum.RESTORE_POINT == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsRestorePoint");
            }
            else if (TestItemEnum.BACKUP == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsBackup");
            }
            else if (TestItemEnum.PELVOVAN_UPDATE == testItem)
            {
                if (m_VCUpdate.IfVU5Available)
                {
                    wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdate");
                }
            }
            else if (TestItemEnum.DEVICE_MANAGER == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"DeviceManager");
            }
            else if (TestItemEnum.INTERNET_CONNECTION == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetConnectivity");
            }
            else if (TestItemEnum.SELF_HEAL == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"SelfHealName");

            }
            else if (TestItemEnum.CREATE_RDVD == testItem)
            {
                wscName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"CreateRDVDName");
            }
            return wscName;
        }
        /// <summary>
        /// This status-only overload passes the same local for all four ref parameters, so the text
        /// outputs overwrite one another and are thrown away. The other parameterless overloads
        /// below work the same way.
        /// </summary>
        public int CheckFireWall()
        {
            string tmp = String.Empty;
            return CheckFireWall(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks the firewall through Security Center provider 1. GOOD gives the enabled text,
        /// NOTMONITORED is returned as NOTMONITOREDINREPORT, and any other health is returned
        /// unchanged with the not-enabled text. For example, health 3 (SNOOZE) returns 3 with the
        /// not-enabled text. An exception returns POOR.
        /// </summary>
        public int CheckFireWall(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;

            try
            {
                WscGetSecurityProviderHealth(1, ref wscStatus);

                if (wscStatus == GOOD)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"FirewallEnabled");

                }
                else if (wscStatus == NOTMONITORED)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"FirewallNotMonitored");
                    wscStatus = NOTMONITOREDINREPORT;
                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"FirewallNotEnabled");
                }
            }
            catch (Exception ex)
            {
                // Reached, for example, when the native function cannot be loaded
                // (DllNotFoundException or EntryPointNotFoundException). The status is then forced
                // to POOR whatever the health variable held.
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"FirewallNotVerified");
                wscStatus = POOR;
                string msg = ex.Message;
            }
            finally
            {
                // Runs on every path, so the name and the Security Center control-panel command
                // are always filled, whatever the outcome.
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"Firewall");
                testCommand = "RunDll32.exe";
                testArg =  "shell32.dll,Control_RunDLL wscui.cpl";
            }
            return wscStatus;
        }

        public int CheckAutoUpdateSetting()
        {
            string tmp = String.Empty;

            return CheckAutoUpdateSetting(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks provider 2, and only GOOD counts as enabled. NOTMONITORED is not remapped here,
        /// so health 1 is returned as 1 with the not-enabled text, unlike the firewall, antivirus
        /// and antispyware checks.
        /// </summary>
        public int CheckAutoUpdateSetting(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;

            try
            {
                WscGetSecurityProviderHealth(2, ref wscStatus);

                if (wscStatus == GOOD)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsAutomaticUpdateSettingsEnabled");

                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsAutomaticUpdateSettingsNotEnabled");
                }
            }
            catch (Exception ex)
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsAutomaticUpdateSettingsNotVerified");
                wscStatus = POOR;
                string msg = ex.Message;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsAutomaticUpdatesettings");
                testCommand = "RunDll32.exe";
                testArg = "shell32.dll,Control_RunDLL wscui.cpl";
            }

            return wscStatus;
        }

        public int CheckAntiVirus()
        {
            string tmp = String.Empty;
            return CheckAntiVirus(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks provider 4 and maps the result the same way as the firewall check, including
        /// NOTMONITORED to NOTMONITOREDINREPORT.
        /// </summary>
        public int CheckAntiVirus(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;

            try
            {
                WscGetSecurityProviderHealth(4, ref wscStatus);

                if (wscStatus == GOOD)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntivirusEnabled");

                }
                else if (wscStatus == NOTMONITORED)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntivirusNotMonitored");
                    wscStatus = NOTMONITOREDINREPORT;
                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntivirusNotEnabled");
                }
            }
            catch (Exception ex)
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntivirusNotVerified");
                wscStatus = POOR;
                string msg = ex.Message;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"Antivirus");
                testCommand = "RunDll32.exe";
                testArg = "shell32.dll,Control_RunDLL wscui.cpl";
            }
            return wscStatus;
        }

        public int CheckAntiSpyware()
        {
            string tmp = String.Empty;
            return CheckAntiSpyware(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks provider 8 with the same mapping as the firewall and antivirus checks.
        /// </summary>
        public int CheckAntiSpyware(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;

            try
            {
                WscGetSecurityProviderHealth(8, ref wscStatus);

                if (wscStatus == GOOD)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntispywareEnabled");

                }
                else if (wscStatus == NOTMONITORED)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntispywareNotMonitored");
                    wscStatus = NOTMONITOREDINREPORT;
                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntispywareNotEnabled");
                }
            }
            catch (Exception ex)
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"AntispywareNotVerified");
                wscStatus = POOR;
                string msg = ex.Message;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"Antispyware");
                testCommand = "RunDll32.exe";
                testArg = "shell32.dll,Control_RunDLL wscui.cpl";
            }
            return wscStatus;
        }

        public int CheckInternetSecuritySetting()
        {
            string tmp = String.Empty;
            return CheckInternetSecuritySetting(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks provider 16. As in the automatic update check, any health other than GOOD is
        /// returned unchanged with the not-enabled text.
        /// </summary>
        public int CheckInternetSecuritySetting(ref string testName, ref string testDescription, ref string testCommand, ref String testArg)
        {
            int wscStatus = GOOD;

            try
            {
                WscGetSecurityProviderHealth(16, ref wscStatus);

                if (wscStatus == GOOD)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetSecuritySettingsEnabled");

                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetSecuritySettingsNotEnabled");
                }
            }
            catch (Exception ex)
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetSecuritySettingsNotVerified");
                wscStatus = POOR;
                string msg = ex.Message;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetSecuritySettings");
                testCommand = "RunDll32.exe";
                testArg = "shell32.dll,Control_RunDLL wscui.cpl";
            }
            return wscStatus;
        }

        public int CheckUserAccountSettings()
        {
            string tmp = String.Empty;
            return CheckUserAccountSettings(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks provider 32 with the same pattern as the internet settings check: GOOD or the raw
        /// health, and POOR on an exception.
        /// </summary>
        public int CheckUserAccountSettings(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;

            try
            {
                WscGetSecurityProviderHealth(32, ref wscStatus);

                if (wscStatus == GOOD)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"UserAccountControlSettingsEnabled");

                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"UserAccountControlSettingsNotEnabled");
                }
            }
            catch (Exception ex)
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"UserAccountControlSettingsNotVerified");
                wscStatus = POOR;
                string msg = ex.Message;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"UserAccountControlsettings");
                testCommand = "RunDll32.exe";
                testArg = "shell32.dll,Control_RunDLL wscui.cpl";
            }
            return wscStatus;
        }

        public int CheckWindowsUpdate()
        {
            string tmp = String.Empty;
            return CheckWindowsUpdate(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Uses the Windows Update Agent only when IsConnectedToInternet reports GOOD. Offline, it
        /// returns NOTMONITOREDINREPORT without searching. Online, any pending software update
        /// gives NOTMONITOREDINREPORT and none gives GOOD. An exception from the agent gives POOR.
        /// </summary>
        public int CheckWindowsUpdate(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;
            // Starts at GOOD, so if the connectivity call throws, the finally block still chooses
            // the Windows Update control panel instead of the wizard.
            int bIsInternetConnected = GOOD;

            try
            {
                bIsInternetConnected = IsConnectedToInternet();
                if (bIsInternetConnected == GOOD)
                {
                    UpdateSessionClass uSession = new UpdateSessionClass();
                    IUpdateSearcher uSearcher = uSession.CreateUpdateSearcher();
                    // The query asks for updates that are not installed and are of type Software,
                    // so driver updates are not counted. The search is synchronous and blocks this
                    // thread until it completes.
                    ISearchResult sResult = uSearcher.Search("IsInstalled=0 and Type='Software'");
                    if (sResult.Updates.Count > 0)
                    {
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsUpdateNotInstalled");
                        wscStatus = NOTMONITOREDINREPORT;
                    }
                    else
                    {
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsUpdateInstalled");
                        wscStatus = GOOD;
                    }
                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsUpdateNotVerifiedNoConnection");
                    
                    // No connection is reported as not monitored instead of POOR, so being offline
                    // is not counted as a failed check.
                    wscStatus = NOTMONITOREDINREPORT;
                }
            }
            catch
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsUpdateNotVerified");
                wscStatus = POOR;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsUpdate");

                // Online, the user is sent to the Windows Update control-panel item. Offline, the
                // user is sent to the xwizards.dll wizard with the same arguments
                // IsConnectedToInternet uses.
                if (bIsInternetConnected == GOOD)
                {
                    testCommand = @"C:\windows\system32\control.exe";
                    testArg = "wuaucpl.cpl";
                }
                else
                {
                    testCommand = "RunDll32.exe";
                    testArg = "xwizards.dll,RunWizard {7071ECA0-663B-4bc1-A1FA-B97F3B917C55} /z -ShowFinishPage";
                }
            }

            return wscStatus;
        }

        public int CheckWindowsBackup()
        {
            string tmp = String.Empty;
            return CheckWindowsBackup(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Takes one of two paths. If MyMemoryCenter.exe is missing from proName or the UI culture
        /// is not en-US, it reads Windows Backup state from the registry and the native helper;
        /// otherwise it asks BackupAPI for account, file and last-backup state. Both paths compare
        /// the last backup with a cutoff 30 days before now. testOption records the path taken, and
        /// the finally block uses it to choose the name and the launch command.
        /// </summary>
        public int CheckWindowsBackup(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            String AccountId = default(string);
            bool Activated = default(bool);
            int wscStatus = SNOOZE;
            int testOption = 0;
            // This is the folder searched for MyMemoryCenter.exe. It switches to the x86 Program
            // Files folder when C:\Windows\syswow64 exists, which is the case on 64-bit Windows.
            string proName = @"C:\Program Files\My Memory Center";
            try
            {
                if (Directory.Exists(@"C:\Windows\syswow64"))
                    proName = @"C:\Program Files (x86)\My Memory Center";

                DateTime dtLastSuccess = DateTime.MinValue;
                DateTime dtCurrentTime = DateTime.Now;
                // A backup newer than this cutoff counts as current. For example, 31 days after a
                // backup the cutoff is one day later than the backup, so the backup counts as not
                // current.
                dtCurrentTime = dtCurrentTime.Subtract(new TimeSpan(30, 0, 0, 0));

                // The BackupAPI path runs only when both conditions fail: the exe exists and the
                // culture is exactly "en-US".
                if (!File.Exists(proName + @"\MyMemoryCenter.exe") || _vccomm.CurrentCulture != "en-US")
                {
                    testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsBackup");
                    testOption = 1;
                    try
                    {
                        RegistryKey regTmp;
                        // OpenSubKey with one argument opens the key read-only. A missing key
                        // returns null, which leads to status 102 with the BackupOption text.
                        regTmp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsBackup\Status");

                        if (regTmp != null)
                        {

                            int chk;
                            chk = GetAutomaticBackupStatus();

                            bool unknowndoing = false;

                            // Any helper result other than 1 forces status 102 even when a valid
                            // timestamp is stored.
                            if (chk != 1)
                            {
                                unknowndoing = true;
                            }


                            // Unboxes a QWORD value. If LastSuccess is missing (null) or stored as
                            // another registry type, the cast throws and the inner catch returns
                            // 8.
                            long backupinfo = (long)regTmp.GetValue("LastSuccess");

                            // A zero timestamp also gives 102. Otherwise the FILETIME is converted
                            // to local time: newer than the cutoff gives GOOD, and older gives
                            // NOTMONITORED (1), which is not remapped to 101 here.
                            if (!unknowndoing && 0 != backupinfo)
                            {
                                dtLastSuccess = DateTime.FromFileTime(backupinfo);
                                if (dtLastSuccess > dtCurrentTime)
                                {
                                    wscStatus = GOOD;
                                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsBackupCurrent");
                                }
                                else
                                {
                                    wscStatus = NOTMONITORED;
                                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsBackupNotCurrent");
                                }
                            }
                            else
                            {
                                // Status 102 with the BackupOption text covers a helper result
                                // other than 1 or a zero timestamp. The same pair is used when the
                                // Status key is absent.
                                wscStatus = 102;
                                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"BackupOption");
                            }
                            regTmp.Close();
                        }
                        else
                        {
                            wscStatus = 102;
                            testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"BackupOption");
                        }



                    }
                    catch
                    {
                        // Any registry or native helper failure, including a DLL that cannot load
                        // or an invalid LastSuccess value, returns 8 with the not-verified text,
                        // and testOption stays 1.
                        wscStatus = 8;
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsBackupNotVerified");
                    }
                }
                else
                {
                    int files = 0;
                    int failures = 0;
                    int status = 0;
                    DateTime dtLastSet = DateTime.MinValue;

                    testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenter");
                    testOption = 2;
                    try
                    {
                        // The three calls fill the account state, the file counts with a status,
                        // and the last backup date. An exception from any of them returns 6.
                        BackupAPI.Business.GetAccountStatus(ref AccountId, ref Activated);
                        BackupAPI.Business.GetFilesInfo(ref files, ref failures, ref status);
                        BackupAPI.Business.GetLastBackupDate(ref dtLastSet);
                        if (Activated)
                        {
                            // A backup strictly older than the cutoff returns 4, and one at or
                            // after it returns GOOD. For example, a backup 10 days old is after
                            // the cutoff, so the result is GOOD.
                            if (dtCurrentTime > dtLastSet)
                            {
                                wscStatus = 4;
                                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenterNotCurrent");
                            }
                            else
                            {
                                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenterCurrent");
                                wscStatus = GOOD;
                            }
                            // A nonzero status from GetFilesInfo replaces the age result with 5
                            // and the failed text, so a recent backup with errors still reports 5.
                            if (0 != status)
                            {
                                wscStatus = 5;
                                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenterFailed");
                            }
                        }
                        else
                        {
                            // An inactive account returns SNOOZE, and the date and status that
                            // were fetched are not used.
                            wscStatus = SNOOZE;
                            testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenterNotActive");
                        }
                    }
                    catch
                    {
                        wscStatus = 6;
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenterNotVerified");
                    }
                }
            }
            catch
            {
                // Failures outside the inner blocks, such as in the directory, file or culture
                // checks, fall back to the Windows Backup presentation with status 8.
                wscStatus = 8;
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsBackupNotVerified");
                testOption = 1;
            }
            finally
            {
                // testOption is 1 or 2 by the time this runs, because both branches and the outer
                // catch set it. Option 1 renames the item to BackupFiles, replacing the earlier
                // name, and opens Backup and Restore in Control Panel. Option 2 launches
                // MyMemoryCenter.exe with no arguments.
                switch (testOption)
                {
                    case 1:
                        testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"BackupFiles");
                        testCommand = @"C:\windows\system32\control.exe";
                        testArg = "/name Microsoft.BackupandRestoreCenter";
                        break;
                    case 2:
                        testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"MyMemoryCenter");
                        testCommand = proName + @"\MyMemoryCenter.exe";
                        testArg = "";
                        break;
                }
            }

            return wscStatus;
        }

        public int CheckRestorePoint()
        {
            string tmp = String.Empty;
            return CheckRestorePoint(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Reads the SystemRestore WMI class. No restore points gives POOR. Otherwise it takes the
        /// point the enumeration returns last: a creation time within the last 15 days gives GOOD,
        /// an older one gives POOR, and any WMI or parse error also gives POOR.
        /// </summary>
        public int CheckRestorePoint(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;
            try
            {
                ManagementClass mgtClass = new ManagementClass(@"\\.\root\default:SystemRestore");
                ManagementObjectCollection mgtObject = mgtClass.GetInstances();
                ManagementObjectCollection.ManagementObjectEnumerator mgtEnum = mgtObject.GetEnumerator();

                if (mgtObject.Count == 0)
                {
                    wscStatus = POOR;
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsRestorePointNotEnabled");
                }
                else
                {
                    int i;
                    // Advancing the enumerator Count times leaves Current on the last instance of
                    // the collection.
                    for (i = 0; i < mgtObject.Count; i++)
                    {
                        mgtEnum.MoveNext();
                    }
                    ManagementObject MgtObj = (ManagementObject)mgtEnum.Current;

                    // CreationTime is a WMI DMTF datetime string whose leading digits give year,
                    // month, day and hour. Keeping 10 characters leaves exactly the yyyyMMddHH
                    // shape parsed below. A string shorter than 10 characters makes Remove throw,
                    // which gives POOR.
                    string backupTime = (string)MgtObj["Creationtime"];
                    backupTime = backupTime.Remove(10, (backupTime.Length - 10));

                    /////////////////////////////////////JP, KR and Chinese regional setting enable.
                    DateTime UIBackupTime = new DateTime();
                    // The parsed value has DateTimeKind Unspecified and is compared directly with
                    // local time below.
                    UIBackupTime = DateTime.ParseExact(backupTime, "yyyyMMddHH", null);

                    DateTime dtCurrentTime = DateTime.Now;
                    // This is a 15-day window. Because the comparison below is strict, a point
                    // created exactly at the cutoff counts as not current.
                    dtCurrentTime = dtCurrentTime.Subtract(new TimeSpan(15, 0, 0, 0));

                    if (dtCurrentTime < UIBackupTime)
                    {
                        wscStatus = GOOD;
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsRestorePointCurrent");

                    }
                    else
                    {
                        wscStatus = POOR;
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsRestorePointNotCurrent");
                    }
                }
            }
            catch
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsRestorePointNotVerified");
                wscStatus = POOR;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"WindowsRestorePoint");
                testCommand = @"C:\windows\system32\rstrui.exe";
                testArg = "";
            }

            return wscStatus;
        }

        /// <summary>
        /// Calls the WMI SystemRestore.CreateRestorePoint method with a fixed description and the
        /// given RestorePointType and EventType numbers. Every exception is swallowed and nothing
        /// is returned, so a caller can check the outcome only through CheckRestorePoint
        /// afterwards.
        /// </summary>
        public void CreateRestorePoint()
        {
            try
            {
                ManagementScope configScope = new ManagementScope("\\\\localhost\\root\\default");
                ManagementPath configPath = new ManagementPath("SystemRestore");
                ObjectGetOptions configOpts = new ObjectGetOptions();
                ManagementClass configClass = new ManagementClass(configScope, configPath, configOpts);
                ManagementBaseObject configParams = configClass.GetMethodParameters("CreateRestorePoint");
                configParams["Description"] = @"PELVOVAN Care Automatic Restore Point";
                configParams["RestorePointType"] = 12;
                configParams["EventType"] = 100;
                configClass.InvokeMethod("CreateRestorePoint", configParams, null);
            }
            catch
            {

            }
        }

        public int CheckPelvovanUpdate()
        {
            string tmp = String.Empty;
            return CheckPelvovanUpdate(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Checks connectivity first. Offline, it returns NOTMONITOREDINREPORT and offers the
        /// connection wizard. Online, the update component's result code decides: 5 uses the
        /// returned flag, 7 is handled like no connection, and any other code is treated as not
        /// verified. option selects the launch command in the finally block.
        /// </summary>
        public int CheckPelvovanUpdate(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;
            int option = 0;

            try
            {
                int iInternetConnected = IsConnectedToInternet();
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdate");

                if (iInternetConnected == GOOD)
                {
                    bool IsRequiredUpdateAvailable = false;
                    int callBackResult  = m_VCUpdate.GetPELVOVANSoftwareUptodate(ref IsRequiredUpdateAvailable);
                    // With code 5, a true flag gives the no-missing-updates text and GOOD. A false
                    // flag gives the update-available text, POOR and the update launcher.
                    if(5 == callBackResult)
                    {
                        if (IsRequiredUpdateAvailable)
                        {
                            testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdateNoMissingUpdates");
                            wscStatus = GOOD;
                        }
                        else
                        {
                            testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdateAvailable");
                            option = 1;
                            wscStatus = POOR;
                        }
                    }
                    else if (7 == callBackResult)
                    {
                        // Code 7 gets the same text, status and wizard command as the offline
                        // branch.
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdateNoInternetConnection");
                        option = 2;
                        wscStatus = NOTMONITOREDINREPORT;
                    }
                    else
                    {
                        testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdateNotVerified");
                        option = 1;
                        wscStatus = NOTMONITOREDINREPORT;
                    }
                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdateNoInternetConnection");
                    option = 2;
                    wscStatus = NOTMONITOREDINREPORT;
                }
            }
            catch
            {
                // On an exception, option is reset to 0, so no command is offered. testName keeps
                // the caller's value if the failure happened before it was assigned.
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"PELVOVANUpdateNotVerified");
                wscStatus = NOTMONITOREDINREPORT;
                option = 0;
            }
            finally
            {
                if (1 == option)
                {
                    // Option 1 launches the program whose path the update component returns, with
                    // no arguments.
                    testCommand = m_VCUpdate.GetVUStartPath();
                    testArg = "";
                }
                else if (2 == option)
                {
                    testCommand = @"C:\Windows\system32\rundll32.exe";
                    testArg = "xwizards.dll,RunWizard {7071ECA0-663B-4bc1-A1FA-B97F3B917C55} /z -ShowFinishPage";
                }
                else
                {
                    testCommand = "";
                    testArg = "";
                }
            }

            return wscStatus;
        }

        public int CheckDeviceManager()
        {
            string tmp = String.Empty;
            return CheckDeviceManager(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Queries WMI for Plug and Play devices whose ConfigManagerErrorCode is nonzero, which is
        /// how Device Manager marks a device with a problem. One or more such devices gives POOR,
        /// and none gives GOOD.
        /// </summary>
        public int CheckDeviceManager(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;
            try
            {
                ManagementScope dmscope = new ManagementScope(@"\\.\root\cimv2");
                ObjectQuery query = new ObjectQuery(@"Select * from Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(dmscope, query);
                ManagementObjectCollection retobjectcol = searcher.Get();
                int cnt = retobjectcol.Count;

                if (cnt == 0)
                {
                    wscStatus = GOOD;
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"DeviceManagerNoErrors");

                }
                else
                {
                    wscStatus = POOR;
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"DeviceManagerErrors");

                }
            }
            catch
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"DeviceManagerNotVerified");
                wscStatus = POOR;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"DeviceManager");
                testCommand = "mmc";
                testArg = @"devmgmt.msc";
            }

            return wscStatus;
        }

        public int IsConnectedToInternet()
        {
            string tmp = String.Empty;
            return IsConnectedToInternet(ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Wraps InternetGetConnectedState: true gives GOOD, and false or an exception gives
        /// NOTMONITOREDINREPORT, not POOR. CheckWindowsUpdate and CheckPelvovanUpdate compare this
        /// result with GOOD, so only a reported connection lets them query online.
        /// </summary>
        public int IsConnectedToInternet(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;
            int Description = 0;
            bool ret = false;

            try
            {
                ret = InternetGetConnectedState(out Description, 0);
                if (ret == true)
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetConnectivityOn");
                    wscStatus = GOOD;
                }
                else
                {
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetConnectivityOff");
                    wscStatus = NOTMONITOREDINREPORT;
                }
            }
            catch (Exception ex)
            {
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetConnectivityNotVerified");
                wscStatus = NOTMONITOREDINREPORT;
                string msg = ex.Message;
            }
            finally
            {
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"InternetConnectivity");
                testCommand = @"C:\Windows\system32\rundll32.exe";
                testArg = "xwizards.dll,RunWizard {7071ECA0-663B-4bc1-A1FA-B97F3B917C55} /z -ShowFinishPage";
            }
            return wscStatus;
        }

        public int checkSelfHeal()
        {
            string tmp = String.Empty;
            return checkSelfHeal( ref tmp, ref tmp, ref tmp, ref tmp);
        }

        /// <summary>
        /// Always returns GOOD and writes none of the four strings, so the caller's values come
        /// back unchanged.
        /// </summary>
        public int checkSelfHeal(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = GOOD;
            // function obsolete
            return wscStatus;
        }

        /// <summary>
        /// Compares the full OS version with 6.1, so 6.1 and every later version take the
        /// recovery-disc path. For example, 6.0.6002 returns POOR with all four strings cleared,
        /// while 10.0 goes on to checkRDVDWin7.
        /// </summary>
        public int checkRDVD(ref string testName, ref string testDescription, ref string testCommand, ref string testArg)
        {
            int wscStatus = POOR;

            Version OSVer;
            OSVer = new Version(Environment.OSVersion.Version.ToString());
            Version Win7Ver = new Version("6.1");
            if (OSVer >= Win7Ver)
            {
                wscStatus = checkRDVDWin7(ref testName, ref testDescription, ref testCommand, ref testArg);
            }
            else
            {
                testName = "";
                testDescription = "";
                testArg = "";
                testCommand = "";
            }
            return wscStatus;
        }

        #region Win7
        /// <summary>
        /// Wrapper for PELVOVAN Recovery Crafter API
        /// to determine if FullRDVDSet registry exists
        /// if {value=1}; Full RDVD has been generated.
        /// if {value=0}; Full RDVD has not been generated.
        /// </summary>
        private int checkRDVDWin7(ref string testName, ref string testDescription,
                                ref string testCommand, ref string testArg)
        {
            // The defaults are POOR and shown. setItem starts at none, so if SetVCIItems throws,
            // the exception is swallowed and the item is hidden.
            int wscStatus = POOR;
            bool isToShow = true;

            VCITab setItem = VCITab.none;

            try
            {
                setItem = SetVCIItems();
            }
            catch
            {
            }

            // Only the Present partition state from SetVCIItems includes showCreateDVD. The item
            // therefore shows only when no recovery launcher is installed and the recovery
            // partition passes both utility checks.
            if ((setItem & VCITab.showCreateDVD) != VCITab.showCreateDVD)
            {
                isToShow = false;
            }

            if (isToShow)
            {
                /// To determine Registry FullRDVDSet value existence.
                /// value=1, Full RDVD has been generated.
                /// value=0, Full RDVD has not been generated.
                string attr = VCCommonFunc.GetRegistryValue("FullRDVDSet");
                // The name and the not-done text are set first, so only the done case below has to
                // change anything.
                testName = _vccomm.ReadResourceValue(@"PELVOVANResource", @"CreateRDVDName");
                testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"RDVDNotDone");
                // This is an exact string comparison. A missing value, "0" or any text other than
                // "1" keeps the not-done text and POOR.
                if (attr == "1")
                {
                    wscStatus = GOOD;
                    testDescription = _vccomm.ReadResourceValue(@"PELVOVANResource", @"RDVDDone");
                }
                // This command is not an executable path. The caller has to recognise
                // "MITEVELCODE" itself and route "-CREATE_DISC" to its own handler.
                testCommand = "MITEVELCODE";
                testArg = "-CREATE_DISC";
            }
            else
            {
                // A hidden item still returns POOR, but with all four strings empty.
                testName = "";
                testDescription = "";
                testArg = "";
                testCommand = "";
            }
            return wscStatus;
        }

        /// <summary>
        /// Decides which recovery actions to offer. An installed recovery launcher (see
        /// DoesVRCExist) takes priority and gives showLaunchVRC alone. Otherwise, on 6.1 or later,
        /// the cached partition state chooses the flags: Present gives boot-to-PE, reinstall and
        /// create-disc; NonPresent gives reinstall only; PresentNonWin7 and Unknown give none.
        /// </summary>
        public static VCITab SetVCIItems()
        {
            VCITab setItem = VCITab.none;

            bool bExist = false;
            DoesVRCExist(ref bExist);

            if (bExist)
            {
                setItem = VCITab.showLaunchVRC;
            }
            else
            {
                if (IsOSWin7())
                {
                    // Fills the static Win7RecPartition on first use. Its bool result is not
                    // needed here, because IsOSWin7 has just returned true.
                    CheckWin7RecoveryPartition();

                    switch (Win7RecPartition)
                    {
                        case Win7RecoveryPartition.Unknown:
                            setItem = VCITab.none;
                            break;
                        case Win7RecoveryPartition.Present:
                            setItem = VCITab.showBootToPe | VCITab.showReinstallAppDriver | VCITab.showCreateDVD;
                            break;
                        case Win7RecoveryPartition.NonPresent:
                            setItem = VCITab.showReinstallAppDriver;
                            break;
                        case Win7RecoveryPartition.PresentNonWin7:
                            setItem = VCITab.none;
                            break;
                    }
                }
                else // not Win7/Vista
                {
                    setItem = VCITab.none;
                }
            }

            return setItem;
        }

        /// <summary>
        /// Checks five fixed install paths in order and returns the last one that exists, or an
        /// empty string if none does; isExist is true if any path was found. For example, if the
        /// first and third paths both exist, the third is returned.
        /// </summary>
        public static string DoesVRCExist(ref bool isExist)
        {
            bool findVRC = false;
            string exePath = "";
            string checkPath = @"c:\program files\sony\pelvovan recovery\launcher.exe";

            if (File.Exists(checkPath))
            {
                findVRC = true;
                exePath = checkPath;
            }

            checkPath = @"c:\program files (x86)\sony\pelvovan recovery\launcher.exe";

            if (File.Exists(checkPath))
            {
                findVRC = true;
                exePath = checkPath;
            }

            checkPath = @"c:\windows\sonysys\pelvovan recovery\launcher.exe";

            if (File.Exists(checkPath))
            {
                findVRC = true;
                exePath = checkPath;
            }

            checkPath = @"c:\program files (x86)\sony\pelvovan recovery\vaiorecv.exe";

            if (File.Exists(checkPath))
            {
                findVRC = true;
                exePath = checkPath;
            }

            checkPath = @"c:\program files\sony\pelvovan recovery\vaiorecv.exe";

            if (File.Exists(checkPath))
            {
                findVRC = true;
                exePath = checkPath;
            }

            isExist = findVRC;

            return exePath;
        }

        /// <summary>
        /// Returns true when major.minor.build is at least 6.1, so Windows 7 and every later
        /// version count. For example, 6.0.6002 gives false and 6.1.7601 gives true.
        /// </summary>
        static bool IsOSWin7()
        {
            Version OSVer;
            OperatingSystem osInfo;
            try
            {
                osInfo = Environment.OSVersion;

                OSVer = new Version(osInfo.Version.Major.ToString()
                    + "." + osInfo.Version.Minor.ToString()
                    + "." + osInfo.Version.Build.ToString());
            }
            catch
            {
                osInfo = Environment.OSVersion;

                OSVer = new Version(osInfo.Version.Major.ToString()
                    + "." + osInfo.Version.Minor.ToString()
                    + "." + osInfo.Version.Build.ToString());
            }

            Version Win7Ver = new Version("6.1");
            if (OSVer >= Win7Ver)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false only below 6.1. Otherwise, on the first call, it enables recovery-media
        /// logging, asks the utility whether a recovery partition exists and whether it is the
        /// expected one, stores the answer and calls Cleanup. Later calls return true at once and
        /// keep the cached state.
        /// </summary>
        private static bool CheckWin7RecoveryPartition()
        {
            if (!IsOSWin7())
                return false;

            if (Win7RecPartition == Win7RecoveryPartition.Unknown)
            {
                VCIEnableLog();

                if (PELVOVANRecoveryMedia.Utility.DoesRecoveryPartitionExist())
                {
                    if (PELVOVANRecoveryMedia.Utility.IsRightRecoveryPartition())
                    {
                        Win7RecPartition = Win7RecoveryPartition.Present;
                    }
                    else
                    {
                        Win7RecPartition = Win7RecoveryPartition.PresentNonWin7;
                    }
                }
                else
                {
                    Win7RecPartition = Win7RecoveryPartition.NonPresent;
                }
                // If either utility query throws, the exception propagates with Win7RecPartition
                // still Unknown, so the next call probes again.
                PELVOVANRecoveryMedia.Utility.Cleanup();
            }
            return true;
        }

        /// <summary>
        /// Maps the LoggingLevel registry value to a recovery-media log level by exact,
        /// case-sensitive match. Null, empty or any other text, such as "debug" in lower case,
        /// gives LoggingLevel.None, which is then passed to EnableLog.
        /// </summary>
        private static void VCIEnableLog()
        {
            string logLvl = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_LOGGINGLEVEL);
            PELVOVANRecoveryMedia.LoggingLevel vrcLogLvl = PELVOVANRecoveryMedia.LoggingLevel.None;

            if (!string.IsNullOrEmpty(logLvl))
            {
                if (logLvl == LOGGINGLEVEL_DEBUG)
                {
                    vrcLogLvl = PELVOVANRecoveryMedia.LoggingLevel.Debug;
                }
                else if (logLvl == LOGGINGLEVEL_INFO)
                {
                    vrcLogLvl = PELVOVANRecoveryMedia.LoggingLevel.Info;
                }
                else if (logLvl == LOGGINGLEVEL_WARNING)
                {
                    vrcLogLvl = PELVOVANRecoveryMedia.LoggingLevel.Warning;
                }
                else if (logLvl == LOGGINGLEVEL_ERROR)
                {
                    vrcLogLvl = PELVOVANRecoveryMedia.LoggingLevel.Error;
                }
            }

            PELVOVANRecoveryMedia.Utility.EnableLog(vrcLogLvl);
        }

        #endregion
    }
}

/*
 * Does the license work in-process against the COM tool manager held by IoloSharedObjects. It is
 * what the VCAdmin-side IoloCommon calls when it has no proxy, so remote requests end up here
 * after crossing the named pipe. Only the release, upsell, refresh and activate operations work.
 * The status members throw NotSupportedException because IoloCommon answers those from its own
 * cache. Each failure is logged, and the refresh and activate methods turn it into
 * LicENoSuchHardware with empty outputs.
 */
using System;
using System.Diagnostics;
using PELVOVANIntegrations.Tools;
using ioloToolsTypeLib;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;
using MiteVelToolkit.APIs;
using MiteVelToolkit.Logger;

namespace JalreZa.IoloCommonWcf
{
    public class IoloCommonImpl : IIoloCommon
    {
        /// <summary>
        /// IoloCommon creates this class with new, so composition does not fill these imports;
        /// DisplayUpsellOrLicenseMaintenancePage resolves them from the application service when
        /// they are null.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        private ILocalizationService localizationService;

        [System.ComponentModel.Composition.Import]
        private ILaunchBrowser _launchBrowser;

        /// <summary>
        /// Releases every cached tool and the tool manager of this process.
        /// </summary>
        public void ReleaseIoloObjects()
        {
            IoloSharedObjects.ReleaseObjects();
        }

        /// <summary>
        /// Status members are answered by IoloCommon, never by this class.
        /// </summary>
        public bool CanIoloRun
        {
            get { throw new NotSupportedException(); }
        }

        public bool UACAccepted
        {
            get { throw new NotSupportedException(); }
        }

        public void ShowLicenseWarnings()
        {
            throw new NotSupportedException();
        }

        public bool ShowUpsell
        {
            get { throw new NotSupportedException(); }
        }

        public IoloLicenseStatus IoloStatus
        {
            get { throw new NotSupportedException(); }
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source)
        {
            try
            {
                if (_launchBrowser == null)
                    _launchBrowser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();

                if (localizationService == null)
                    localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

                // Falls back to "en" when no localization service can be found.
                string locale = "en";
                if (localizationService != null)
                    locale = localizationService.UICulture;
                IToolManager toolManager = IoloSharedObjects.ToolManager;

                // The page type starts at 3 and changes only for Unknown, which gives 1, and
                // Expired, which gives 2; every other status keeps 3.
                int pageType = 3; // manual upsell

                switch (reason)
                {
                    case IoloLicenseStatus.Unknown:
                        pageType = 1;
                        break;
                    case IoloLicenseStatus.Expired:
                        pageType = 2;
                        break;
                    default:
                        break;
                }

                // Each known source maps to 1 through 4, and an unmatched source keeps 1. For
                // example, VSTR gives 3.
                int sku = 1; // Iolo's constant for .DISPLAY.

                switch (source)
                {
                    case IoloLicenseSource.DISPLAY:
                        sku = 1;
                        break;
                    case IoloLicenseSource.IXBI:
                        sku = 2;
                        break;
                    case IoloLicenseSource.VSTR:
                        sku = 3;
                        break;
                    case IoloLicenseSource.VDLS:
                        sku = 4;
                        break;
                    default:
                        break;
                }

                //Getting Icons to appear correctly on top of browser. 
                Process[] thisProgs;
                Process thisProg;
                // The parent window handle is set only when exactly one process of that name is
                // found; with none or several, the browser keeps its current parent.
                thisProgs = System.Diagnostics.Process.GetProcessesByName("NorlaLia");
                if (thisProgs.Length == 1) //Should only ever be one of these processes running
                { //As a fallback will continue if there are multiple processes running.
                    thisProg = thisProgs[0];
                    _launchBrowser.ParentWindowHandel = thisProg.MainWindowHandle;
                }

                // If the browser helper does not allow a connection, nothing is shown and no error
                // is raised.
                if (_launchBrowser.IsConnectionAllowed(true, true))
                {
                    toolManager.DisplayUpsell(pageType, locale, sku);
                }

            }
            catch (Exception ex)
            {
                // Failures are logged with their stack trace only; callers get no indication.
                _logger.Log(String.Format("Iolo Exception on IoloCommonImpl DisplayUpsellOrLicenseMaintenancePage {0}", ex.StackTrace), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Method:    RefreshLicenseStatus
        /// 
        /// Remarks:   call the Iolo Toolmanager dll.
        /// 
        /// </summary>
        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false)
        {
            // Asks the tool manager for the status, honouring the caller's internet flag. A
            // DateTooInPast result is asked again with internet allowed, if the browser helper
            // permits a connection. The registration email and key are read in both cases, and the
            // library's result code is cast to IoloLicenseErrorCodes.
            try
            {
                // GetLicenseStatus() in TM dll can have upsell pointtext langague sent,
                // upsell ignores the text sent and displays english so we are not sending it.
                
                IToolManager toolManager = IoloSharedObjects.ToolManager;
                int stat;
                    var result = toolManager.GetLicenseStatus(out stat, out daysRemaining, canConnectToInternet);
                    status = (IoloLicenseStatus)stat;

                // Can't figure out the date, perhaps because the date on the computer is wrong.
                // So now will try to get the date over the internet, but only if there is a net connection is allowed.
                ILaunchBrowser ilaunch = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
                    // The retry can happen even when the caller already allowed the internet,
                    // giving a second online lookup.
                    if (status == IoloLicenseStatus.DateTooInPast && ilaunch.IsConnectionAllowed(false, false))
                    {
                        result = toolManager.GetLicenseStatus(out stat, out daysRemaining, true);
                    }

                    // The status is converted again because the retry may have replaced stat.
                    status = (IoloLicenseStatus)stat;
                    toolManager.GetRegistrationInfo(out email, out key);
                    
                return (IoloLicenseErrorCodes)result;
            }
            catch (Exception ex)
            {
                // Any COM or lookup failure is logged and reported as LicENoSuchHardware with
                // Unknown status, 0 days and empty strings.
                _logger.Log(String.Format("Iolo Exception on IoloCommonImpl RefreshLicenseStatus {0}", ex.StackTrace), Category.Exception, Priority.High);
                status = IoloLicenseStatus.Unknown;
                daysRemaining = 0;
                email = String.Empty;
                key = String.Empty;
                return IoloLicenseErrorCodes.LicENoSuchHardware;
            }
        }

        /// <summary>
        /// Passes the key and email to the tool manager and casts its numeric out-code to
        /// IoloLicenseErrorCodes; exceptions become LicENoSuchHardware.
        /// </summary>
        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            try
            {
                int result;
                IToolManager toolManager = IoloSharedObjects.ToolManager;

                toolManager.ActivateLicense(key, email, out result);

                return (IoloLicenseErrorCodes)result;
            }
            catch (Exception ex)
            {
                _logger.Log(String.Format("Iolo Exception on IoloCommonImpl ActivateLicense {0}", ex.StackTrace), Category.Exception, Priority.High);
                return IoloLicenseErrorCodes.LicENoSuchHardware;
            }
        }

        /// <summary>
        /// Resolved when the object is built and used by every catch block above.
        /// </summary>
        private readonly ILogger _logger =AppCore.ApplicationService.GetInstanceOf<ILogger>();
    }
}

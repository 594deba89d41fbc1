using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.APIs;
using MiteVelToolkit.Eula;
using MiteVelToolkit.Logger;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.ProgressBar;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.UserAccessControl;
using MiteVelToolkit.HighPrivilegeCommonFunc;

using MiteVel.Utilities;

using System.Windows.Input;
using System.ComponentModel.Composition;

using AdvancedToolsAPI;

using AdvancedToolsPL.View;
using AdvancedToolsPL.Model;



namespace AdvancedToolsPL.ViewModel
{
    /// <summary>
    /// View model for the diagnostics page. It shows which tests this machine offers, starts them,
    /// and reports results in modal dialogs.
    /// </summary>
    [Export]
    public class DiagnosticsViewModel : BaseViewModel
    {
        [Import]
        private INotification _notification;

        [Import]
        private Lazy<UserAccessControl> _userAccessControl;

        IHardwareDiagnostic _HWDiagnostics;

        DiagnosticMessegeDialog _diagnosticsMsg;

        IPluginExtensionManager _extensionManager = null;

        ILocalizationService _localizationService;

        ILogger _logger = null;
        bool _isVideoTest;
        bool _isBatteryDiag;
        #region Commands
        public ICommand StartDiagCommand { get; set; }

        private bool _isDiagsEnabled;
        public bool IsDiagsEnabled
        {
            get { return _isDiagsEnabled; }
            set { _isDiagsEnabled = value; }
        }

        private bool _isIgnoreTestResult;
        private bool IsIgnoreTestResult
        {
            get { return _isIgnoreTestResult; }
            set { _isIgnoreTestResult = value; }
        }

        private string _filterPluginTitle;
        public string FilterPluginTitle
        {
            get { return _filterPluginTitle; }
            set { _filterPluginTitle = value; }
        }

        private string _filterPluginDescription;
        public string FilterPluginDescription
        {
            get { return _filterPluginDescription; }
            set { _filterPluginDescription = value; }
        }

        private string _currentTestName;
        private string CurrentTestName
        {
            get { return _currentTestName; }
            set { _currentTestName = value; }
        }

        #endregion

        private bool _isCpuDiagAvail;
        public bool IsCpuDiagAvail
        {
            get
            {
                return _isCpuDiagAvail;
            }
            set
            {
                _isCpuDiagAvail = value;
                this.OnPropertyChanged("IsCpuDiagAvail");
            }
        }

        private bool _isCpuFanDiagAvail;
        public bool IsCpuFanDiagAvail
        {
            get
            {
                return _isCpuFanDiagAvail;
            }
            set
            {
                _isCpuFanDiagAvail = value;
                this.OnPropertyChanged("IsCpuFanDiagAvail");
            }
        }

        private bool _isMemoryDiagAvail;
        public bool IsMemoryDiagAvail
        {
            get { return _isMemoryDiagAvail; }
            set
            {
                _isMemoryDiagAvail = value;
                this.OnPropertyChanged("IsMemoryDiagAvail");
            }
        }

        private bool _isHddDiagAvail;
        public bool IsHddDiagAvail
        {
            get
            {
                return _isHddDiagAvail;
            }
            set
            {
                _isHddDiagAvail = value;
                this.OnPropertyChanged("IsHddDiagAvail");
            }
        }

        private bool _isHddAdvDiagAvail;
        public bool IsHddAdvDiagAvail
        {
            get
            {
                return _isHddAdvDiagAvail;
            }
            set
            {
                _isHddAdvDiagAvail = value;
                this.OnPropertyChanged("IsHddAdvDiagAvail");
            }
        }

        private bool _isVideoDiagAvail;
        public bool IsVideoDiagAvail
        {
            get
            {
                return _isVideoDiagAvail;
            }
            set
            {
                _isVideoDiagAvail = value;
                this.OnPropertyChanged("IsVideoDiagAvail");
            }
        }

        private bool _isCdDiagAvail;
        public bool IsCdDiagAvail
        {
            get { return _isCdDiagAvail; }
            set
            {
                _isCdDiagAvail = value;
                this.OnPropertyChanged("IsCdDiagAvail");
            }
        }

        private bool _isDvdDiagAvail;
        public bool IsDvdDiagAvail
        {
            get
            {
                return _isDvdDiagAvail;
            }
            set
            {
                _isDvdDiagAvail = value;
                this.OnPropertyChanged("IsDvdDiagAvail");
            }
        }

        private bool _isMemStickDiagAvail;
        public bool IsMemStickDiagAvail
        {
            get
            {
                return _isMemStickDiagAvail;
            }
            set
            {
                _isMemStickDiagAvail = value;
                this.OnPropertyChanged("IsMemStickDiagAvail");
            }
        }

        private bool _isUsbDiagAvail;
        public bool IsUsbDiagAvail
        {
            get
            {
                return _isUsbDiagAvail;
            }
            set
            {
                _isUsbDiagAvail = value;
                this.OnPropertyChanged("IsUsbDiagAvail");
            }
        }

        private bool _isPcmciaDiagAvail;
        public bool IsPcmciaDiagAvail
        {
            get
            {
                return _isPcmciaDiagAvail;
            }
            set
            {
                _isPcmciaDiagAvail = value;
                this.OnPropertyChanged("IsPcmciaDiagAvail");
            }
        }

        private bool _isLanDiagAvail;
        public bool IsLanDiagAvail
        {
            get
            {
                return _isLanDiagAvail;
            }
            set
            {
                _isLanDiagAvail = value;
                this.OnPropertyChanged("IsLanDiagAvail");
            }
        }

        private bool _isBatteryDiagAvail;
        public bool IsBatteryDiagAvail
        {
            get
            {
                return _isBatteryDiagAvail;
            }
            set
            {
                _isBatteryDiagAvail = value;
                this.OnPropertyChanged("IsBatteryDiagAvail");
            }
        }

        private bool _isBluRayDiagAvail;
        public bool IsBluRayDiagAvail
        {
            get
            {
                return _isBluRayDiagAvail;
            }
            set
            {
                _isBluRayDiagAvail = value;
                this.OnPropertyChanged("IsBluRayDiagAvail");
            }
        }

        private bool _isWebRadioDiagAvail;
        public bool IsWebRadioDiagAvail
        {
            get
            {
                return _isWebRadioDiagAvail;
            }
            set
            {
                _isWebRadioDiagAvail = value;
                this.OnPropertyChanged("IsWebRadioDiagAvail");
            }
        }
        private bool _isOddDiagAvail;
        public bool IsOddDiagAvail
        {
            get
            {
                return _isOddDiagAvail;
            }
            set
            {
                _isOddDiagAvail = value;
                this.OnPropertyChanged("IsOddDiagAvail");
            }
        }
        private bool _isMediaInfoDiagAvail;
        public bool IsMediaInfoDiagAvail
        {
            get
            {
                return _isMediaInfoDiagAvail;
            }
            set
            {
                _isMediaInfoDiagAvail = value;
                this.OnPropertyChanged("IsMediaInfoDiagAvail");
            }
        }
        private bool _isAdvDiagLabelEnabled;
        public bool IsAdvDiagLabelEnabled
        {
            get
            {
                return _isAdvDiagLabelEnabled;
            }
            set
            {
                _isAdvDiagLabelEnabled = value;
                this.OnPropertyChanged("IsAdvDiagLabelEnabled");
            }
        }
        private bool _isSDEnabled;
        public bool IsSDEnabled
        {
            get
            {
                return _isSDEnabled;
            }
            set
            {
                _isSDEnabled = value;
                this.OnPropertyChanged("IsSDEnabled");
            }
        }
        private bool _isSelfHealEnabled;
        public bool IsSelfHealEnabled
        {
            get
            {
                return _isSelfHealEnabled;
            }
            set
            {
                _isSelfHealEnabled = value;
                this.OnPropertyChanged("IsSelfHealEnabled");
            }
        }
        private string _quickSeagateDescription;
        public string QuickSeagateDescription
        {
            get
            {
                return _quickSeagateDescription;
            }
            set
            {
                _quickSeagateDescription = value;
            }
        }
        private string _extentSeagateDescription;
        public string ExtentSeagateDescription
        {
            get
            {
                return _extentSeagateDescription;
            }
            set
            {
                _extentSeagateDescription = value;
            }
        }

        private bool _isCPUFDTest = false;

        private List<HWDiagName> _lstDetectedDiags;
        private IHDDConfigSettingManager _iConfig;
        [Import]
        private HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc _HighPrivilege;

        [Import]
        INavigationManager _navigationManager;

        [ImportingConstructor]
        public DiagnosticsViewModel(IHardwareDiagnostic ihw, IPluginExtensionManager extensionManager, IHDDConfigSettingManager iConfig, ILocalizationService localizationService, ILogger logger, IProgressData progressData)
        {
            _logger = logger;
            _HWDiagnostics = ihw;
            _iConfig = iConfig;
            _iConfig.OnConfigChanged += new AdvancedToolsAPI.EventHandler(_iConfig_OnConfigChanged);
            _HWDiagnostics.HWDiagFinishEvent += new AdvancedToolsAPI.HWDiagFinishEventHandle(_HWDiagnostics_HWDiagFinishEvent);
            _HWDiagnostics.SeagateFinishEvent += new AdvancedToolsAPI.SeagateFinishEventHandle(_HWDiagnostics_SeagateFinishEvent);
            _HWDiagnostics.SetProgressbarEvent += new AdvancedToolsAPI.ProgressbarEventHandle(_HWDiagnostics_SetProgressbarEvent);
            _HWDiagnostics.SetStatusTextEvent += new AdvancedToolsAPI.StatusTextEventHandle(_HWDiagnostics_SetStatusTextEvent);
            _HWDiagnostics.ShowDlgBoxEvent += new AdvancedToolsAPI.ShowDlgBoxEventHandle(_HWDiagnostics_ShowDlgBoxEvent);

            _localizationService = localizationService;
            this.DiagnosticExtensions = new ObservableCollection<DiagnosticsExtensionItem>();
            _extensionManager = extensionManager;
            this.StartDiagCommand = new DelegateCommand<string>(this.StartDiags, LockType.None);
            _isVideoTest = false;
            _isBatteryDiag = false;

             this.GetDetectedDiags();
             this.SetSeagateDescription();
             
             this.FilterPluginTitle = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_PageTitle_C").ToString();
             this.FilterPluginDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_InstructionalText_C1").ToString();
        }

        void _iConfig_OnConfigChanged()
        {
            // Refreshes synchronously on whichever thread raised the config-change event.
            Action curAction = new Action(RefreshDetectedDiags);
            curAction();
        }
      

        private void SetSeagateDescription()
        {
            string description = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Description_plus").ToString();
            // Both HDD descriptions share the same trailing text, joined after a single space.
            _quickSeagateDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Description_3b").ToString() + " " + description;
            _extentSeagateDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Description_4b").ToString() + " " + description;
        }

        public ObservableCollection<DiagnosticsExtensionItem> DiagnosticExtensions { get; private set; }

        void _HWDiagnostics_ShowDlgBoxEvent(string message)
        {
            // SHOW MESSAGE
            string msg = string.Format("[Diag] dialog msg: {0}", message);
            _logger.Log(msg, Category.Information, Priority.Medium);

            ShowMessage(message);
        }

        void _HWDiagnostics_SetStatusTextEvent(string statustext)
        {
            // not used
        }

        void _HWDiagnostics_SetProgressbarEvent(double precentvalue)
        {
            // not used
        }

        void _HWDiagnostics_SeagateFinishEvent(FinishStatus e, string fileRef)
        {
            string Message = string.Empty;
            string eresult = string.Empty;
            bool isAlert = true;

            if (e == FinishStatus.AlreadyRunning)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1c").ToString();
                eresult = "ALREADY_RUNNING";
            }
            else if (e == FinishStatus.InitialFailed)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1d").ToString();
                eresult = "UNABLE_INITIAL";
            }
            else if (e == FinishStatus.EnoughHDDSpaceFailed)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1e").ToString();
                eresult = "HDDSPACE_NOT_ENOUGH";
            }
            else if (e == FinishStatus.NoDeviceToScan)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1f").ToString();
                eresult = "NO_DEVICE";
            }
            else if (e == FinishStatus.Successful)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1g").ToString();
                eresult = "SUCCESS";
            }
            else if (e == FinishStatus.AbortedByUser)
            {
                // Aborted
                eresult = "CANCELED";
                isAlert = false;
            }

            // SHOW MESSAGE
            string msg = string.Format("[Diag] seagate finished: {0}", eresult);
            _logger.Log(msg, Category.Information, Priority.Medium);

            // A user cancel is logged but shows no dialog. Any unlisted status shows an empty
            // message.
            if (isAlert)

                this.ShowMessage(Message);
            // Re-enables starting tests whatever the HDD outcome, matching the disable in
            // RunHddTest.
            IsDiagsEnabled = true;
        }

        private string GetRegionAndLanguage(string path)
        {
            const string REGION_FOLDER = "langregion";

            string ret = string.Empty;

            string strRegionFolder = string.Empty;

            // Takes everything from the last "langregion" match, ignoring case, to the end of the
            // path. With no match the folder part stays empty and the path ends in
            // "Contact\\\\Contacts.xml".
            int iIndex = path.LastIndexOf(REGION_FOLDER, System.StringComparison.CurrentCultureIgnoreCase);
            if (iIndex != -1)
            {
                strRegionFolder = path.Substring(iIndex);
            }

            StringBuilder strRegion = new StringBuilder(MiteVel.Utilities.VCUtilities.VCPathManager.ContactXmlFilePath);
            strRegion.Append("Contact\\");
            strRegion.Append(strRegionFolder);
            strRegion.Append("\\Contacts.xml");
            ret = strRegion.ToString();

            return ret;
        }

        private string GetContactXMLFilePath()
        {
            string ContactXMLPath = string.Empty;

            // Will return empty strings "" if the file could not be found or if it does exist but it does not validate
            string strLanguagePath = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.LanguagePath;
            ContactXMLPath = GetRegionAndLanguage(strLanguagePath);

            MiteVel.Utilities.VCUtilities.XsdValidation xsdValidation =
                new MiteVel.Utilities.VCUtilities.XsdValidation(ContactXMLPath,
                                                  MiteVel.Utilities.VCUtilities.VCPathManager.ContactsXSDFilePath);

            // Fallback order: current language, then the region's default language, then the
            // global default. Each candidate must pass validation against the contacts XSD before
            // it is used.
            if (!xsdValidation.Result)
            {
                strLanguagePath = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.CurRegionDefLangPath; // Default Language, same region;
                ContactXMLPath = GetRegionAndLanguage(strLanguagePath);
                xsdValidation = new MiteVel.Utilities.VCUtilities.XsdValidation(ContactXMLPath,
                                                  MiteVel.Utilities.VCUtilities.VCPathManager.ContactsXSDFilePath);

                if (!xsdValidation.Result)
                {
                    strLanguagePath = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.DefaultLangPath; // Default Language, Default Region
                    ContactXMLPath = GetRegionAndLanguage(strLanguagePath);
                    xsdValidation = new MiteVel.Utilities.VCUtilities.XsdValidation(ContactXMLPath,
                                                      MiteVel.Utilities.VCUtilities.VCPathManager.ContactsXSDFilePath);
                }
            }

            // After all three attempts fail, the result is empty; callers treat an empty path as
            // "no contact file" and skip URL lookup.
            if (!xsdValidation.Result)
            {
                // The file does not exist in the region and language folder
                // or that it does not validate
                ContactXMLPath = string.Empty;
            }

            return ContactXMLPath;
        }

        private string GetURLFromContactXMLFile(string XMLFilepath)
        {
            string URLValue = string.Empty;

            try
            {
                KeyUtilities.XMLWrapper xml = new KeyUtilities.XMLWrapper();
                bool bOpenRes = xml.LoadXmlFile(XMLFilepath);

                if (bOpenRes)
                {
                    bool tagRet = false;
                    tagRet = xml.FindChild2("CPUFDSection");
                    if (tagRet)
                    {
                        tagRet = xml.FindChild2("UrlValue");
                        if (tagRet)
                        {
                            URLValue = xml.Content;
                        }
                    }

                    // Validate URL is acceptable
                    bool bIsValidfanURL = false;
                    try
                    {
                        if (!string.IsNullOrEmpty(URLValue))
                        {
                            Uri uri = new Uri(URLValue);

                            // Only http and https URLs are kept. Any other scheme, or text that
                            // Uri cannot parse, empties the result, so no fan link is offered.
                            if (uri.Scheme == Uri.UriSchemeHttp ||
                                uri.Scheme == Uri.UriSchemeHttps)
                            {
                                bIsValidfanURL = true;
                            }
                        }
                    }
                    catch
                    {
                        bIsValidfanURL = false;
                    }

                    if (!bIsValidfanURL)
                    {
                        URLValue = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                //returned default message
            }

            return URLValue;
        }

        private string GetSubCategoryFromContactXML(string XMLFilepath, string Category)
        {
            string subContactXML = string.Empty;

            try
            {
                KeyUtilities.XMLWrapper xml = new KeyUtilities.XMLWrapper();
                bool bOpenRes = xml.LoadXmlFile(XMLFilepath);
                if (bOpenRes)
                {
                    bool tagRet = xml.FindChild2("CPUFDSection");

                    if (tagRet)
                    {
                        tagRet = xml.FindChild2("Category");
                        if (tagRet)
                        {
                            string attrValue = xml.GetAttrValue("Value");
                            // Walks the sibling Category elements until one has a Value attribute
                            // equal to the category. If none matches, the loop stops at the last
                            // sibling and the check below leaves the result empty.
                            while (!attrValue.Equals(Category))
                            {
                                if (xml.NextSibling2())
                                {
                                    attrValue = xml.GetAttrValue("Value");
                                }
                                else
                                {
                                    break;
                                }
                            }

                            if (attrValue.Equals(Category))
                            {
                                int subCateNum = xml.NumChildren;

                                for (int index = 0; index < subCateNum; index++)
                                {
                                    // Every child of the matching category adds "&tag=content", so
                                    // the result starts with "&". For children A=1 and B=2 it is
                                    // "&A=1&B=2".
                                    subContactXML += ("&" + xml.GetChild(index).Tag + "=" + xml.GetChildContentByIndex(index));

                                }
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
                //returned default message
            }

            return subContactXML;
        }

        private string GetredirectFromContactXML(string XMLFilepath)
        {
            string strRedirect = string.Empty;

            try
            {
                KeyUtilities.XMLWrapper xml = new KeyUtilities.XMLWrapper();
                bool bOpenRes = xml.LoadXmlFile(XMLFilepath);
                if (bOpenRes)
                {
                    bool tagRet = false;
                    tagRet = xml.FindChild2("CPUFDSection");

                    if (tagRet)
                    {
                        tagRet = xml.FindChild2("Redirect");
                        if (tagRet)
                        {
                            strRedirect = xml.Content;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //returned default message
            }

            // An empty or missing Redirect element, or a failed load, falls back to "1", so the
            // Redirect parameter is never empty.
            if (string.IsNullOrEmpty(strRedirect))
            {
                strRedirect = "1";
            }

            return strRedirect;
        }

        private string GetFanURL(HWDiagTestResult TestResult)
        {
            string strFanURL = string.Empty;
            string strContactXMLFilepath = GetContactXMLFilePath();
            if (!string.IsNullOrEmpty(strContactXMLFilepath))
            {
                strFanURL = GetURLFromContactXMLFile(strContactXMLFilepath);
            }

            if (!string.IsNullOrEmpty(strFanURL))
            {
                // The caller's URL gets "?" plus the parameters, so a configured URL that already
                // has a query string ends up with a second "?".
                strFanURL = strFanURL + "?" + GetFanURLParameter(TestResult, strContactXMLFilepath);
            }

            return strFanURL;
        }

        private bool IsSupportFanDiagnostics(string categoryName)
        {
            bool bIssupport = false;

            try
            {
                KeyUtilities.XMLWrapper xml = new KeyUtilities.XMLWrapper();
                string strContactXMLFilepath = GetContactXMLFilePath();

                if (!string.IsNullOrEmpty(strContactXMLFilepath))
                {
                    bool bOpenRes = xml.LoadXmlFile(strContactXMLFilepath);

                    if (bOpenRes)
                    {
                        bool tagRet = false;
                        // The result of finding CPUFDSection is ignored here, unlike the other
                        // readers, so the Category search runs from wherever the wrapper is
                        // positioned if the section is missing.
                        xml.FindChild2("CPUFDSection");

                        tagRet = xml.FindChild2("Category");
                        if (tagRet)
                        {
                            if (xml.NumChildren > 0)
                            {
                                xml = xml.FirstChild();
                                string strTagName = string.Empty;
                                do
                                {
                                    // Child tags are compared with the category name
                                    // case-insensitively, so "fan1" matches "Fan1".
                                    strTagName = xml.Tag.ToUpperInvariant();

                                    if (strTagName.Equals(categoryName.ToUpperInvariant()))
                                    {
                                        bIssupport = true;
                                        break;
                                    }

                                    xml = xml.NextSibling();
                                }
                                while (xml != null);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bIssupport;
        }

        private bool IsPostProductCode()
        {
            bool bIssupport = false;

            try
            {
                KeyUtilities.XMLWrapper xml = new KeyUtilities.XMLWrapper();
                MiteVel.Utilities.VCUtilities.VCCommonFunc commofunc = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance;
                string strContactXMLFilepath = GetContactXMLFilePath();

                if (!string.IsNullOrEmpty(strContactXMLFilepath))
                {
                    bool bOpenRes = xml.LoadXmlFile(strContactXMLFilepath);

                    if (bOpenRes)
                    {
                        bool tagRet = false;
                        tagRet = xml.FindChild2("CPUFDSection");

                        string strValue = string.Empty;
                        if (tagRet)
                        {
                            strValue = xml.GetAttrValue("ProductCode");
                            // Only an attribute equal to "true", ignoring case, turns this on; a
                            // missing or empty attribute means false.
                            if (!string.IsNullOrEmpty(strValue) && strValue.ToUpperInvariant().Equals("TRUE"))
                            {
                                bIssupport = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bIssupport;
        }

        private bool IsPostSerialNum()
        {
            bool bIssupport = false;

            try
            {
                KeyUtilities.XMLWrapper xml = new KeyUtilities.XMLWrapper();
                MiteVel.Utilities.VCUtilities.VCCommonFunc commofunc = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance;
                string strContactXMLFilepath = GetContactXMLFilePath();

                if (!string.IsNullOrEmpty(strContactXMLFilepath))
                {
                    bool bOpenRes = xml.LoadXmlFile(strContactXMLFilepath);

                    if (bOpenRes)
                    {
                        bool tagRet = false;
                        tagRet = xml.FindChild2("CPUFDSection");

                        string strValue = string.Empty;
                        if (tagRet)
                        {
                            strValue = xml.GetAttrValue("Serial");
                            if (!string.IsNullOrEmpty(strValue) && strValue.ToUpperInvariant().Equals("TRUE"))
                            {
                                bIssupport = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return bIssupport;
        }

        private string GetFanURLParameter(HWDiagTestResult TestResult, string XMLPath)
        {
            string FanURLParameter = string.Empty;

            string regionStr = string.Empty;
            string serialNum = string.Empty;
            string modelName = string.Empty;
            string language = string.Empty;
            string RedirectValue = string.Empty;
            string Category = string.Empty;

            string productcode = string.Empty;
            string subProductCode = string.Empty;

            MiteVel.Utilities.KeyUtilities.SystemInformationWrapper.GetSerialNumber(ref serialNum);

            MiteVel.Utilities.KeyUtilities.SystemInformationWrapper keyUtilities = MiteVel.Utilities.KeyUtilities.SystemInformationWrapper.Instance;
            keyUtilities.GetModelName(ref modelName);

            MiteVelToolkit.Localization.LocalizationSupport localization = new MiteVelToolkit.Localization.LocalizationSupport();
            regionStr = localization.GetCurrentRegion();


            string strLang = System.Globalization.CultureInfo.CurrentUICulture.ToString();
            // Keeps the text before the first '-' of the UI culture name, so "en-US" gives "en". A
            // culture name with no '-' is used whole.
            int dashIndex = strLang.IndexOf("-");
            language = dashIndex >= 0 ? strLang.Substring(0, dashIndex) : strLang;
            // Only CPUFDL1Pass and CPUFDL2Pass set a category; any other result leaves Category
            // empty in the query.
            if (TestResult == HWDiagTestResult.CPUFDL1Pass)
            {
                Category = "Fan1";
            }
            else if (TestResult == HWDiagTestResult.CPUFDL2Pass)
            {
                Category = "Fan2";
            }

            RedirectValue = GetredirectFromContactXML(XMLPath);
            // The query string is joined from raw values with no URL encoding. With redirect "1",
            // region "US", language "en", model "M1" and category "Fan1" it reads
            // "Redirect=1&Region=US&OSLanguage=en&ModelName=M1&Category=Fan1".
            FanURLParameter = "Redirect=" + RedirectValue + "&Region=" + regionStr + "&OSLanguage=" + language + "&ModelName=" + modelName + "&Category=" + Category;

            if (IsPostProductCode())
            {
                if (!string.IsNullOrEmpty(serialNum))
                {
                    // Takes the first 8 characters of the serial number as the product code; a
                    // non-empty serial shorter than 8 characters throws here, and nothing in this
                    // method catches it.
                    subProductCode = serialNum.Substring(0, 8);
                }
                FanURLParameter = FanURLParameter + "&ProductCode=" + subProductCode;
            }

            if (IsPostSerialNum())
            {
                FanURLParameter = FanURLParameter + "&Serial=" + serialNum;
            }

            return FanURLParameter;
        }
        void _HWDiagnostics_HWDiagFinishEvent(HWDiagTestResult HWDiagResult)
        {
            bool bIsalert = false;
            string Message = string.Empty;

            if (HWDiagResult == HWDiagTestResult.HWDiagSuccess)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1a").ToString();
            }
            else if (HWDiagResult == HWDiagTestResult.HWDiagPartSuccess)
            {
                Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1b").ToString();
            }
            else if (HWDiagResult == HWDiagTestResult.HWDiagFailed)
            {
                bIsalert = true;
            }

            // Battery, memory and media-info tests set this flag. Their normal result dialog is
            // skipped, and only the battery test shows its own health dialog.
            if (IsIgnoreTestResult)
            {
                if (_isBatteryDiag)
                {
                    bool isbatteryInfoReady = false;
                    BatterHealthStatusEnum _mainBatteryHealthStatus = BatterHealthStatusEnum.BATTERYSTATUSOK;
                    BatterHealthStatusEnum _extBatteryHealthStatus = BatterHealthStatusEnum.BATTERYSTATUSOK;
                    Dictionary<BatteryType, BatterHealthStatusEnum> dscs = _HWDiagnostics.GetBatteryHealth();
                    // Only when a bat1 entry is present does the main-battery status count. If
                    // bat1 is missing or OK, the dialog built below uses only the bat2 status,
                    // which defaults to OK.
                    if (dscs.ContainsKey(BatteryType.bat1))
                    {
                        _mainBatteryHealthStatus = dscs[BatteryType.bat1];
                        isbatteryInfoReady = true;
                    }
                    if (dscs.ContainsKey(BatteryType.bat2))
                    {
                        _extBatteryHealthStatus = dscs[BatteryType.bat2];

                    }
                    BatteryStatusDialog batteryStatusDialog;
                    if (isbatteryInfoReady && _mainBatteryHealthStatus != BatterHealthStatusEnum.BATTERYSTATUSOK)
                    {
                        batteryStatusDialog = new BatteryStatusDialog(_extBatteryHealthStatus, _mainBatteryHealthStatus, _localizationService);
                        batteryStatusDialog.ShowDialog();
                    }
                    else
                    {
                        batteryStatusDialog = new BatteryStatusDialog(_extBatteryHealthStatus, _localizationService);
                        batteryStatusDialog.ShowDialog();
                    }
                    _isBatteryDiag = false;
                }
                IsDiagsEnabled = true;
                IsIgnoreTestResult = false;
                _navigationManager.RestorePluginState();
                return;
            }
            
            // A failed test publishes a failure event for contact and support instead of showing a
            // dialog. The fan test's levels are handled in the branch below; only its outright
            // failure is published here.
            if ((bIsalert && !_isCPUFDTest) || HWDiagResult == HWDiagTestResult.CPUFDFailed)
            {
                // SHOW MESSAGE
                _logger.Log("[Diag] hw failed.", Category.Information, Priority.Medium);

                MiteVelToolkit.App.CrossModuleCommunication<DiagnosticsFailureXME>.Publish(new DiagnosticsFailureXME() { EventTarget = "ContactAndSupport", TestName = CurrentTestName });
            }
            else
            {
                // Replaces the {0} placeholder in the success message with the localized test
                // name. For the fan test, the branch below sets Message.
                Message = Message.Replace("{0}", CurrentTestName);
                // For the fan test, L1 pass gives the success text and any other non-failed result
                // gives the fail text. The support link is added only when a valid URL exists and
                // the contact file lists the category.
                if (_isCPUFDTest && HWDiagResult != HWDiagTestResult.CPUFDFailed)
                {
                    if (HWDiagResult == HWDiagTestResult.CPUFDL1Pass)
                    {
                        Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_fanMessage_success").ToString();
                    }
                    else
                    {
                        Message = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_fanMessage_fail").ToString();
                    }
                    string fanURL = GetFanURL(HWDiagResult);
                    if (!string.IsNullOrEmpty(fanURL))
                    {
                        string category = string.Empty;
                        if (HWDiagResult == HWDiagTestResult.CPUFDL1Pass)
                        {
                            category = "Fan1";
                        }
                        else
                        {
                            category = "Fan2";
                        }

                        if (IsSupportFanDiagnostics(category))
                        {
                            string fanURLMessage = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_fanMessage_launch").ToString();

                            Message = Message + "\n" + fanURLMessage;

                            ShowCPUFDMessage(Message, fanURL);
                        }
                        else
                        {
                            ShowMessage(Message);
                        }
                    }
                    else
                    {
                        ShowMessage(Message);
                    }

                }
                else
                {
                    ShowMessage(Message);
                }

                // SHOW MESSAGE
                string msg = string.Format("[Diag] hw finished: {0}", Message);
                _logger.Log(msg, Category.Information, Priority.Medium);
            }

            // Runs on every path except the ignore-result path, which returns early after doing
            // its own restore and re-enable.
            _navigationManager.RestorePluginState();
            IsDiagsEnabled = true;
            if (_isVideoTest)
            {
                _isVideoTest = false;
                // Clears the shared video-test flag only if it is present and currently true, so
                // other readers of the property bag see that the test has ended.
                if (MiteVelToolkit.App.AppCore.AppCore.PropertyBag != null && MiteVelToolkit.App.AppCore.AppCore.PropertyBag.ContainsKey("IsVideoTestActive") && (bool)MiteVelToolkit.App.AppCore.AppCore.PropertyBag["IsVideoTestActive"])
                {
                    MiteVelToolkit.App.AppCore.AppCore.PropertyBag["IsVideoTestActive"] = false;
                }
            }
            
        }


        /// <summary>
        /// Modal dialog that shows the fan-test message together with the support link.
        /// </summary>
        void ShowCPUFDMessage(String message, string fanURL)
        {
            DiagnosticMessageForCpuFD cpufdMsg = new DiagnosticMessageForCpuFD(message, fanURL);
            cpufdMsg.ShowDialog();
        }

        /// <summary>
        /// Shows a modal dialog centred on the main window, so this call blocks until the user
        /// closes it.
        /// </summary>
        void ShowMessage(String message)
        {

            // Create the dialog.
            _diagnosticsMsg = new DiagnosticMessegeDialog
            {
                Messege = message,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };



            _diagnosticsMsg.ShowDialog();
        }

        public void GetDetectedDiags()
        {
            _lstDetectedDiags = _HWDiagnostics.GetHardwareDiagnosticTools();

            // add plugin extensions
            AddExtensions(_extensionManager.GetExtensions("AdvancedTools", "Diagnostics"));
            SetAvailableDiags();
        }

        public void RefreshDetectedDiags()
        {
            _lstDetectedDiags = _HWDiagnostics.GetHardwareDiagnosticTools();
            // Only these three flags are reset before re-detection. The other availability flags
            // are never cleared, so a test once detected stays shown.
            IsCpuFanDiagAvail = false;
            IsOddDiagAvail = false;
            IsHddAdvDiagAvail = false;
            SetAvailableDiags();
        }

        /// <summary>
        /// Rebuilds the extension list from scratch. The battery-info extension is recognised by
        /// its localized title and is listed only when a battery is present.
        /// </summary>
        private void AddExtensions(Lazy<IPluginExtension, IPluginExtensionMetadata>[] extensions)
        {
            // clear anything that is already there (otherwise duplicates may appear)
            this.DiagnosticExtensions.Clear();

            foreach (var extension in extensions)
            {
                DiagnosticsExtensionItem extensionItem = new DiagnosticsExtensionItem();
                extensionItem.Title = _localizationService.GetLocalizedResource<string>(extension.Metadata.PluginName, extension.Metadata.TitleKey);
                extensionItem.Description = _localizationService.GetLocalizedResource<string>(extension.Metadata.PluginName, extension.Metadata.DescriptionKey);
                extensionItem.Visual = extension.Value.GetPluginExtensionVisual;
                extensionItem.ExecuteDiagnosticCommand = new DelegateCommand(() => extension.Value.NavigateToContent(), LockType.None);

                // Falls back to the application service when MEF did not inject the privileged
                // helper.
                if (null ==_HighPrivilege)
                {
                     _HighPrivilege = MiteVelToolkit.App.AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();
                }

                string strBattertInfo = _localizationService.GetLocalizedResource<string>("", "08.10_Label_17a");

                if (strBattertInfo == extensionItem.Title)
                {
                    if (_HighPrivilege.IsBatteryExist())
                    {
                        this.DiagnosticExtensions.Add(extensionItem);
                    }
                }
                else
                {
                    this.DiagnosticExtensions.Add(extensionItem);
                }

                // LOG MESSAGE
                string msg = string.Format("[Diag] extension item added: {0}", extensionItem.Title);
                _logger.Log(msg, Category.Information, Priority.Medium);
            }
        }

        private void SetAvailableDiags()
        {
            IsAdvDiagLabelEnabled = false;
            // Adding the diagnostics
            for (int i = 0; i < _lstDetectedDiags.Count; i++)
            {
                string msg;
                switch (_lstDetectedDiags[i])
                {
                    case HWDiagName.BDROM:
                        IsBluRayDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "BDROM");
                        break;

                    case HWDiagName.CDROM:
                        IsCdDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "CDROM");
                        break;

                    case HWDiagName.CPU:
                        IsCpuDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "CPU");
                        break;
                    case HWDiagName.CPUFD:
                        IsCpuFanDiagAvail = true;
                        IsAdvDiagLabelEnabled = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "CPUFD");
                        break;

                    case HWDiagName.DVDROM:
                        IsDvdDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "DVDROM");
                        break;

                    case HWDiagName.HD:
                        IsHddDiagAvail = true;
                        // HD and HDAdv switch each other off, so whichever comes later in the
                        // detected list wins.
                        IsHddAdvDiagAvail = false;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "HD");
                        break;
                    
                    case HWDiagName.HDAdv:
                        IsHddAdvDiagAvail = true;
                        IsHddDiagAvail = false;
                        IsAdvDiagLabelEnabled = true; //GA bug for seagte test need this label in AT folder
                        msg = string.Format("[Diag] Setting detected diag: {0}", "HD_ADVANCE");
                        break;

                    case HWDiagName.LAN:
                        IsLanDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "LAN");
                        break;

                    case HWDiagName.MEMORY:
                        IsMemoryDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "MEMORY");
                        break;

                    case HWDiagName.MEMORYSTICK:
                        IsMemStickDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "MEMORYSTICK");
                        break;

                    case HWDiagName.PCMCIA:
                        IsPcmciaDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "PCMCIA");
                        break;

                    case HWDiagName.USB:
                        IsUsbDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "USB");
                        break;

                    case HWDiagName.VIDEO:
                        IsVideoDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "VIDEO");
                        break;
                    case HWDiagName.ODD:
                        IsOddDiagAvail = true;
                        IsAdvDiagLabelEnabled = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "ODD");
                        break;
                    case HWDiagName.MEDIAINFO:
                        IsMediaInfoDiagAvail = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "MEDIAINFO");
                        break;
                    case HWDiagName.SD:
                        IsSDEnabled = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "SD");
                        break;
                    case HWDiagName.SELFHEAL:
                        IsSelfHealEnabled = true;
                        msg = string.Format("[Diag] Setting detected diag: {0}", "SelfHeal");
                        break;
                    default:
                        msg = string.Format("[Diag] Setting detected diag: {0}", "UNKNOWN");
                        break;
                }

                // LOG MESSAGE
                _logger.Log(msg, Category.Information, Priority.Medium);

                // Re-enabled only inside the loop, so an empty detected list leaves the enabled
                // state unchanged.
                this.IsDiagsEnabled = true;
            }
        }

        public void StartDiags(string arg)
        {
            // Ignores clicks while a test is running; this flag is cleared before a test starts
            // and set again when its finish event arrives.
            if (!IsDiagsEnabled)
                return;

            // LOG MESSAGE
            string msg = string.Format("[Diag] Starting diag: {0}", arg);
            _logger.Log(msg, Category.Information, Priority.Medium);

            // Resets the per-run flags so a previous test's mode cannot carry over into this
            // result handler.
            IsIgnoreTestResult = false;
            _isCPUFDTest = false;
            HWDiagName diag = HWDiagName.UNKNOWN;
            switch (arg)
            {
                case "BATTERY":
                    MetricsController.LogItem("Diagnostic", "BATTERY", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_17a").ToString();
                    diag = HWDiagName.BATTERY;
                    _isBatteryDiag = true;
                    IsIgnoreTestResult = true;
                    break;

                case "BDROM":
                    MetricsController.LogItem("Diagnostic", "BDROM", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_8a").ToString();
                    diag = HWDiagName.BDROM;
                    ShowMessage(_localizationService.GetLocalizedResource("AdvancedTools", "08.16_Message_1c").ToString());
                    break;

                case "CDROM":
                    MetricsController.LogItem("Diagnostic", "CDROM", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_6a").ToString();
                    diag = HWDiagName.CDROM;
                    ShowMessage(_localizationService.GetLocalizedResource("AdvancedTools", "08.16_Message_1a").ToString());
                    break;

                case "CPU":
                    MetricsController.LogItem("Diagnostic", "CPU", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_1a").ToString();
                    diag = HWDiagName.CPU;
                    break;

                case "CPUFD":
                    MetricsController.LogItem("Diagnostic", "CPUFD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_16a").ToString();
                    diag = HWDiagName.CPUFD;
                    _isCPUFDTest = true;
                    break;

                case "DVDROM":
                    MetricsController.LogItem("Diagnostic", "DVDROM", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_7a").ToString();
                    diag = HWDiagName.DVDROM;
                    ShowMessage(_localizationService.GetLocalizedResource("AdvancedTools", "08.16_Message_1b").ToString());
                    break;

                case "HD":
                    MetricsController.LogItem("Diagnostic", "HD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_18a").ToString();
                    diag = HWDiagName.HD;
                    break;

                case "HD_ADVANCE_QUICK":
                    MetricsController.LogItem("Diagnostic", "HD_ADVANCE_QUICK", "Click");
                    RunHddTest(true);
                    break;

                case "HD_ADVANCE_EXTENSIVE":
                    MetricsController.LogItem("Diagnostic", "HD_ADVANCE_EXTENSIVE", "Click");
                    RunHddTest(false);
                    break;

                case "LAN":
                    MetricsController.LogItem("Diagnostic", "LAN", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_11a").ToString();
                    diag = HWDiagName.LAN;
                    break;

                case "MEMORY":
                    MetricsController.LogItem("Diagnostic", "MEMORY", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_2a").ToString();
                    diag = HWDiagName.MEMORY;
                    IsIgnoreTestResult = true;
                    break;

                case "MEMORYSTICK":
                    MetricsController.LogItem("Diagnostic", "MEMORYSTICK", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_9a").ToString();
                    diag = HWDiagName.MEMORYSTICK;
                    break;

                case "PCMCIA":
                    MetricsController.LogItem("Diagnostic", "PCMCIA", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_12a").ToString();
                    diag = HWDiagName.PCMCIA;
                    break;

                case "USB":
                    MetricsController.LogItem("Diagnostic", "USB", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_10a").ToString();
                    diag = HWDiagName.USB;
                    break;

                case "VIDEO":
                    MetricsController.LogItem("Diagnostic", "VIDEO", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_5a").ToString();
                    diag = HWDiagName.VIDEO;
                    _isVideoTest = true;
                    // Adds or overwrites the shared flag so other modules can see that a video
                    // test is in progress; the finish handler clears it.
                    if (!MiteVelToolkit.App.AppCore.AppCore.PropertyBag.ContainsKey("IsVideoTestActive"))
                    {
                        MiteVelToolkit.App.AppCore.AppCore.PropertyBag.Add("IsVideoTestActive", true);
                    }
                    else
                    {
                        MiteVelToolkit.App.AppCore.AppCore.PropertyBag["IsVideoTestActive"] = true;
                    }
                    break;
                case "ODD":
                    MetricsController.LogItem("Diagnostic", "ODD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_13a").ToString();
                    diag = HWDiagName.ODD;
                    break;
                case "SD":
                    MetricsController.LogItem("Diagnostic", "SD", "Click");
                    CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_20a").ToString();
                     diag = HWDiagName.SD;
                    break;
                case "MEDIAINFO":
                    MetricsController.LogItem("Diagnostic", "MEDIAINFO", "Click");
                     CurrentTestName = _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_14a").ToString();
                     diag = HWDiagName.MEDIAINFO;
                     IsIgnoreTestResult = true;
                    break;
                case "SELFHEAL":
                    MetricsController.LogItem("Diagnostic", "SELFHEAL", "Click");
                    if (_userAccessControl.Value.IsUACDisabled())
                    {
                        // cannot run self heal
                        string Message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                        string title = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                        System.Windows.MessageBox.Show(Message, title);
                        return;
                    }
                    else
                    {
                        // solve self heal
                        _navigationManager.SaveCurrentPluginState();
                        _navigationManager.SetContentPanelSize(ShellState.Shrunk);
                        PublishToSolve(_navigationManager);
                    }
                    break;

                default:
                    break;
            }

            // Only cases that set a diag name reach this block. The HDD and self-heal cases handle
            // their own flow and leave diag UNKNOWN.
            if (diag != HWDiagName.UNKNOWN)
            {

                IsDiagsEnabled = false;
                _HWDiagnostics.ExecuteHardwareDiagnosticTool(diag);

                // after test - save plugin state before sending back diag results
                _navigationManager.SaveCurrentPluginState();
                _navigationManager.SetContentPanelSize(ShellState.Shrunk);

            }
        }
        public void PublishToSolve(INavigationManager navigationManager)
        {
            SolveSelfHealXME e = new SolveSelfHealXME();
            e.NavigationManager = navigationManager;
            e.EventTarget = "-launchSefHeal";
            CrossModuleCommunication<SolveSelfHealXME>.Publish(e);
        }

        public void RunHddTest(bool isShortTest)
        {
            // LOG MESSAGE
            string msg = string.Format("[Diag] Starting HDD diag (short?): {0}", isShortTest);
            _logger.Log(msg, Category.Information, Priority.Medium);

            // With UAC turned off, the HDD test and self-heal are refused and a notice is shown
            // instead.
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string Message = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string title = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                System.Windows.MessageBox.Show(Message, title);
                return;
            }
            else
            {
                EulaViewModel eula = new EulaViewModel(EulaType.HDD);
                // Stops without a test if the HDD licence agreement is not accepted.
                if (!eula.VerifyEula(true))
                    return;
            }

            // Set the test name
            string strtestname = isShortTest ? _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_3a").ToString() : _localizationService.GetLocalizedResource("AdvancedTools", "08.10_Label_4a").ToString();
            
            // Checks free space before starting. When space runs short only a message appears and
            // the Diags flag stays enabled, because no finish event will follow.
            if (_HWDiagnostics.IsEnoughSpace())
            {
                // Run seagate diags
                IsDiagsEnabled = false;
                _HWDiagnostics.StartSeagateHDDDiag(isShortTest);
                return;
            }
            else
            {
                string diagmsg = _localizationService.GetLocalizedResource("AdvancedTools", "08.14_Message_1e").ToString();
                // LOG MESSAGE
                string ms = string.Format("[Diag] seagate can not start: {0}", "HDDSPACE_NOT_ENOUGH");
                _logger.Log(ms, Category.Information, Priority.Medium);
                ShowMessage(diagmsg);
            }
        }

        public void OnCancel(object sender, EventArgs eventArgs)
        {
            // LOG MESSAGE
            _logger.Log("[Diag] Canceling HDD diag test", Category.Information, Priority.Medium);

            // the progress bar has ended
            // and the user has clicked on the
            // the Cancel button
            _HWDiagnostics.AbortSeagateDiagnostic();

        }

        public void ExportHtmlReport(ExportReportXME exportReport)
        {

            // The export result does not change anything; both outcomes just end the method.
            if (_HWDiagnostics.ExportSeagateReportToHTML(exportReport.reportNumber, exportReport.htmlFilePath))
                return;
        }
    }
}

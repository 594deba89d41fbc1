/*
 * Turns catalog records from SoftwareInformationFactory into SoftwareItem entries for display, and
 * launches their applications and help files. Every catalog query carries culture strings that
 * SetLocalizationParameters fixes once in the constructor. While items are built, catalog path
 * strings are reduced by GetValidAppPath, GetLaunchParamter and ReplacePathEnvironment to a
 * concrete path and its arguments. Those strings may hold several ';'-separated variants, quoted
 * paths, arguments and %NAME% parts. Versions are read from a file, from its other Program Files
 * or SysWOW64 location, or from a registry value. LaunchApp runs the chosen path on a worker
 * thread and tells UI listeners through ProgramFinishEvent on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

using Microsoft.Win32;

using LearnAPI;
using MiteVelToolkit.Localization;
using MiteVelToolkit.ShowHelp;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit.App;

using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

namespace LearnBL
{
     /// <summary>
     /// Exported through MEF as ISoftwareManager. The container calls the importing constructor
     /// with a localization service and fills the [Import] field afterwards, so help launching
     /// relies on a composed instance.
     /// </summary>
     [Export(typeof(ISoftwareManager))]
	public class SoftwareManager : ISoftwareManager
	{
        /// <summary>
        /// Root names that ReadRegistry compares with the first backslash segment of a registry
        /// path. The match is exact and case-sensitive, and any other root leaves regKey null so no
        /// key is opened.
        /// </summary>
        private const string HKLM = "HKLM";
        private const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        private const string HKEY_USERS = "HKEY_USERS";
        private const string HKEY_CURRENT_USERS = "HKEY_CURRENT_USERS";
        private const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";
        private const string HKEY_CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";

		#region Properties
        /// <summary>
        /// MEF sets this field after the constructor returns, and nothing else in this class
        /// assigns it. It stays null on an instance created with new outside the container, which
        /// LaunchHelpFile depends on.
        /// </summary>
        [Import]
        private ILaunchHelp _iLaunchHelp;

        private ILocalizationSupport _localizationSupport;
        private ObservableCollection<SoftwareContainer> _softwareContainerList;
        private ObservableCollection<SoftwareContainer> _updateSoftwareContainerList;
        private ObservableCollection<SoftwareContainer> _softwareContainerOriginalList;
        private InstallSoftwareItem _selectedSoftware;

        /// <summary>
        /// Backing delegate for ProgramFinishEvent. LaunchApp raises it on the UI dispatcher after
        /// the launch call returns, and only when the application file exists.
        /// </summary>
        event ExternalProgramFinishEventHandler _programFinishEvent;

        private Thread CreateSWList_BackgroundWorkerThread;

		#endregion

		#region ISoftware Members

		public event ExternalProgramFinishEventHandler ProgramFinishEvent
		{
			add { _programFinishEvent += value;}
			remove { _programFinishEvent -= value;}
		}

        public ObservableCollection<SoftwareContainer> Software
        {
            get
            {
                return _softwareContainerList;
            }
        }

        public ObservableCollection<SoftwareContainer> UpdateSoftware
        {
            get
            {
                return _updateSoftwareContainerList;
            }
        }

        public ObservableCollection<SoftwareContainer> SoftwareOriginal
        {
            get
            {
                return _softwareContainerOriginalList;
            }
        }

        public InstallSoftwareItem SelectedSoftware
        {
            get
            {
                return _selectedSoftware;
            }
            set { _selectedSoftware = value; }
        }

        /// <summary>
        /// Icon path given to any item whose catalog icon file is not on disk. It is formed by
        /// plain string concatenation onto the program data path.
        /// </summary>
        string _defaultIconFile = VCPathManager.VCProgramDataPath  + @"Icon\Default_ico.png";

        /// <summary>
        /// These culture strings are set once by SetLocalizationParameters and passed with every
        /// catalog query. ParseLearnXML also compares _strCul with a learn file's LangRegion. All
        /// three stay empty when no localization service is supplied.
        /// </summary>
        private string _strCul = string.Empty;
        private string _strCulForSMDF = string.Empty;
        private string _strRegionForSMDF = string.Empty;



        #endregion

        #region Constructor
        /// <summary>
        /// The culture fields are fixed here and assigned nowhere else, so this instance does not
        /// see a later change of UI culture.
        /// </summary>
        [ImportingConstructor]
        public SoftwareManager(ILocalizationSupport iLocalizationSupport)
        {
            _localizationSupport = iLocalizationSupport;
            SetLocalizationParameters();
        }

        #endregion Constructor

        #region ISoftwareManager Members

        /// <summary>
        /// A fresh factory decides whether the catalog database is usable, and its answer is
        /// returned unchanged.
        /// </summary>
        public bool ValidDatabase()
        {
            bool retValidDB = false;
            SoftwareInformationFactory softInfoFactory = new SoftwareInformationFactory();
            retValidDB = softInfoFactory.ValidDatabase();
            return retValidDB;
        }

        /// <summary>
        /// The catalog's software in the user's language: every item Manage My Software lists, or
        /// (isLearn) the items that have learn files.
        /// </summary>
        public SoftwareInformation[] GetCatalogSoftwareList(bool isLearn)
        {
            // Returns the factory's records as they are. Unlike the list methods below, no paths
            // are resolved and no versions are read from disk.
            return new SoftwareInformationFactory().GetSoftwareList(isLearn, _strCul, _strCulForSMDF, _strRegionForSMDF);
        }

        /// <summary>
        /// Appends to observerCol one entry per pair of software and main category, where a main
        /// category is one with an empty MainCategoryID. Software with no main category adds
        /// nothing, and entries already in the collection stay.
        /// </summary>
        public void GetLearnSoftwareList(ref ObservableCollection<SoftwareItem> observerCol)
        {
            SoftwareInformationFactory softInfoFactory = new SoftwareInformationFactory();
            SoftwareInformation[] softwareList = softInfoFactory.GetSoftwareList(true, _strCul,_strCulForSMDF, _strRegionForSMDF);
            foreach (SoftwareInformation softwareInformation in softwareList)
            {
                // The item is built once per software so that size, application path and launch
                // parameter are resolved once. Each clone copies those values instead of resolving
                // them again.
                SoftwareItem item = CreateSoftwareItem(softwareInformation);
                foreach (SoftwareCategory categoryInfo in item.SoftwareCategory.Where(s => string.IsNullOrEmpty(s.MainCategoryID)).ToList())
                {
                    // Each clone gets its own new MainCategory object, so setting CategoryId here
                    // changes neither the other entries nor the catalog record.
                    SoftwareItem newItem = CloneSoftwareItem(softwareInformation, item);
                    newItem.MainCategory.CategoryId = categoryInfo.CategoryID;
                    newItem.MainCategory.CategoryName = categoryInfo.CategoryName;
                    observerCol.Add(newItem);
                }
            } //endfor            
        }

        /// <summary>
        /// Appends one entry per subcategory (a category with MainCategoryID set), labelled with
        /// its parent's name; main categories alone give no entries. Example: main category M with
        /// subcategories S1 and S2 gives two entries, both with MainCategory named M, and
        /// SubCategory "S1 " and "S2 ".
        /// </summary>
        public void GetLearnSoftwareListForListView(ref ObservableCollection<SoftwareItem> observerCol)
        {
            SoftwareInformationFactory softInfoFactory = new SoftwareInformationFactory();
            SoftwareInformation[] softwareList = softInfoFactory.GetSoftwareList(true, _strCul,_strCulForSMDF, _strRegionForSMDF);


            foreach (SoftwareInformation softwareInformation in softwareList)
            {
                SoftwareItem item = CreateSoftwareItem(softwareInformation);
                List<SoftwareCategory> lstMainCategory = item.SoftwareCategory.Where(s => string.IsNullOrEmpty(s.MainCategoryID)).ToList();
                List<SoftwareCategory> lstSubCategory = item.SoftwareCategory.Where(s => !string.IsNullOrEmpty(s.MainCategoryID)).ToList();
                //for finding the "One Type PC" sub category.
                foreach (SoftwareCategory subCategory in lstSubCategory)
                {
                    SoftwareItem newItem = CloneSoftwareItem(softwareInformation, item);

                    // Each subcategory's MainCategoryID must equal the CategoryID of a main
                    // category of the same software. With no match the list is empty and indexing
                    // [0] throws out of this method.
                    List<SoftwareCategory> mainCategory = lstMainCategory.Where(s => s.CategoryID.Equals(subCategory.MainCategoryID)).ToList();
                    // A new LearnCategory replaces the one the clone made, so only the name and id
                    // are set here and the SMID is not copied.
                    newItem.MainCategory = new LearnCategory();
                    newItem.MainCategory.CategoryName = mainCategory[0].CategoryName;
                    newItem.MainCategory.CategoryId = subCategory.MainCategoryID;
                    newItem.SubCategory = subCategory.CategoryName + " ";
                    observerCol.Add(newItem);
                }
            } //endfor            
        }

        /// <summary>
        /// Builds a display item from a catalog record and resolves facts on disk: installed size,
        /// launchable path and arguments, current version, help file and icon.
        /// </summary>
        private SoftwareItem CreateSoftwareItem(SoftwareInformation softwareInformation)
        {
            double size = 0;
            if (!string.IsNullOrEmpty(softwareInformation.InstalledSize))
            {
                try
                {
                    size = System.Convert.ToDouble(softwareInformation.InstalledSize);
                }

                catch { }
            }

            SoftwareItem item = new SoftwareItem()
            {
                Id = softwareInformation.SMID,
                ReleaseId = softwareInformation.ReleaseID,
                Name = softwareInformation.Name,
                Icon = softwareInformation.Icon,
                CompanyName = softwareInformation.Vendor,
                InstalledOn = softwareInformation.InstallOn,
                ShortDescription = softwareInformation.Summary,
                InstalledSize = size,
                PathLongDecription = softwareInformation.PathLongDesCription,
                PathBackgroundImage = softwareInformation.PathBackgroundImage,
                PathMovie = softwareInformation.PathMovie,
                PathApplication = GetValidAppPath(softwareInformation.PathToApplication),
                SoftwareCategory = softwareInformation.CategoryInfo,
                MainCategory = softwareInformation.MainCategory,
                SubCategoryArray = softwareInformation.SubCategoryArray,
                LaunchParameter = GetLaunchParamter(softwareInformation.PathToApplication),
            };

            // The catalog version is kept unless a version can be read through the verification
            // path, in which case that version wins.
            string strVersion = softwareInformation.Version;

            if (!string.IsNullOrEmpty(softwareInformation.VerificationPath))
            {
                // ParseVerificationPath picks the variant for this OS bitness and resolves %NAME%.
                // ReadVersion returns empty when neither the file nor the registry yields a
                // version.
                string strVerificationPath = ParseVerificationPath(softwareInformation.VerificationPath);
                string strNewVersion = ReadVersion(strVerificationPath);
                if (!string.IsNullOrEmpty(strNewVersion))
                {
                    strVersion = strNewVersion;
                }
            }
            item.Version = strVersion;
            // For [S0315777]. build help file path from learn xml file.
            if (("JP" == _localizationSupport.GetCurrentRegion())
                && !string.IsNullOrEmpty(softwareInformation.PathLearnXML))
            {
                // The help path is built only for region "JP" with a learn XML. ParseLearnXML
                // returns a path only when the XML matches this culture and SMID, otherwise an
                // empty string, and GetValidAppPath turns the result into a concrete path.
                string strHelpFilePath = GetValidAppPath(ParseLearnXML(softwareInformation.PathLearnXML, softwareInformation.SMID));
                //ParseLearnXML only support Japan. 
                if (File.Exists(strHelpFilePath))
                {
                    item.PathHelpFile = strHelpFilePath;
                }
                // When the file is missing and the path names "Program Files" but not "Program
                // Files (x86)", the x86 variant is stored without checking that it exists. In any
                // other miss PathHelpFile is not set here.
                if(!File.Exists(strHelpFilePath))
                {
                    if(strHelpFilePath.Contains("Program Files") && !strHelpFilePath.Contains("Program Files (x86)"))
                    {
                        item.PathHelpFile = strHelpFilePath.Replace("Program Files", "Program Files (x86)");
                    }
                }
            }
            else
            {
                // Outside region JP, or without a learn XML, the item gets no help file.
                item.PathHelpFile = string.Empty;
            }

            // File.Exists is false for null or empty paths as well, so those items also get the
            // default icon.
            if (!File.Exists(softwareInformation.Icon))
            {
                item.Icon = _defaultIconFile;
            }
            return item;
        }

        /// <summary>
        /// Builds a second item from the same record. Size, application path, launch parameter and
        /// category lists are taken from the already built item, while version, help path and icon
        /// are resolved again from the record.
        /// </summary>
        private SoftwareItem CloneSoftwareItem(SoftwareInformation softwareInformation, SoftwareItem item)
        {
            SoftwareItem newItem = new SoftwareItem()
            {
                Id = softwareInformation.SMID,
                ReleaseId = softwareInformation.ReleaseID,
                Name = softwareInformation.Name,
                Icon = softwareInformation.Icon,
                CompanyName = softwareInformation.Vendor,
                InstalledOn = softwareInformation.InstallOn,
                ShortDescription = softwareInformation.Summary,
                InstalledSize = item.InstalledSize,
                PathLongDecription = softwareInformation.PathLongDesCription,
                PathBackgroundImage = softwareInformation.PathBackgroundImage,
                PathMovie = softwareInformation.PathMovie,
                PathApplication = item.PathApplication,
                SubCategoryArray = item.SubCategoryArray,
                SoftwareCategory = item.SoftwareCategory,
                MainCategory = new LearnCategory()
                {
                    CategoryId = softwareInformation.MainCategory.CategoryId,
                    CategoryName = softwareInformation.MainCategory.CategoryName,
                    SMID = softwareInformation.MainCategory.SMID,
                },
                LaunchParameter = item.LaunchParameter,
            };
            // Unlike CreateSoftwareItem, when nothing is read from disk the version falls back to
            // VersionCheckAfterInstallation rather than to Version.
            if (!string.IsNullOrEmpty(softwareInformation.VerificationPath))
            {
                string strVerificationPath = ParseVerificationPath(softwareInformation.VerificationPath);
                newItem.Version = ReadVersion(strVerificationPath);
            }

            if (string.IsNullOrEmpty(newItem.Version))
            {
                newItem.Version = softwareInformation.VersionCheckAfterInstallation;
            }
         
            // For [S0315777]. build help file path from learn xml file.
            if ((_localizationSupport.GetCurrentRegion() == "JP")
                && !string.IsNullOrEmpty(softwareInformation.PathLearnXML))
            {
                // Same JP help-file rule as in CreateSoftwareItem, including the unchecked x86
                // fallback below.
                string strHelpFilePath = ParseLearnXML(softwareInformation.PathLearnXML, softwareInformation.SMID);
                strHelpFilePath = GetValidAppPath(strHelpFilePath);
                //ParseLearnXML only support Japan. 
                if (File.Exists(strHelpFilePath))
                {
                    newItem.PathHelpFile = strHelpFilePath;
                }
                if (!File.Exists(strHelpFilePath))
                {
                    if (strHelpFilePath.Contains("Program Files") && !strHelpFilePath.Contains("Program Files (x86)"))
                    {
                        newItem.PathHelpFile = strHelpFilePath.Replace("Program Files", "Program Files (x86)");
                    }
                }
            }
            else
            {
                newItem.PathHelpFile = string.Empty;
            }

            if (!File.Exists(softwareInformation.Icon))
            {
                newItem.Icon = _defaultIconFile;
            }
            return newItem;
        }

        public bool HasRequiredLearnFiles(SoftwareItem softItem)
        {
            return softItem.HasLearn;
        }

        public string GetBackgroungImage(SoftwareItem softItem)
        {
            // Returns the path only when the file exists now, otherwise the empty string, so
            // callers can test for empty without touching the disk again.
            string strPathBackgroundImage = string.Empty;
            if (!string.IsNullOrEmpty(softItem.PathBackgroundImage) && File.Exists(softItem.PathBackgroundImage))
            {
                strPathBackgroundImage = softItem.PathBackgroundImage;
            }
            return strPathBackgroundImage;
        }

        public string GetLongDescription(SoftwareItem softItem)
        {           
            return softItem.PathLongDecription;
        }

        public bool HasHelpFile(SoftwareItem softItem)
        {
            // True only for a non-empty help path that exists at the time of the call. The path
            // itself was chosen when the item was built.
            bool retResult = false;
            if (!string.IsNullOrEmpty(softItem.PathHelpFile) && File.Exists(softItem.PathHelpFile))
            {
                retResult = true;
            }
            return retResult;
        }

        /// <summary>
        /// Starts the item's application on a new thread, so the caller returns at once. When
        /// PathApplication is empty or missing, nothing is launched and the finish event is not
        /// raised.
        /// </summary>
        public void LaunchApp(SoftwareItem softwareItem)
        {
            Thread launchAppThread = new Thread(() => 
            {
                string pathParam = string.Empty;
                string param = string.Empty;
                // appPath is the path resolved by GetValidAppPath when the item was built, with
                // the arguments already removed.
                string appPath = softwareItem.PathApplication;
                //[S0391784] add vsnclient.exe as a separate special case, needs to add parameter.
                if(softwareItem.Id.Equals("PELVOVANSmartNetwork"))
                {
                    // For one special-cased ID, the full command is read again from the catalog
                    // and GetValidAppPathAndParam extracts its argument text. The name-matched
                    // executable branch below passes that text on.
                    SoftwareInformationFactory softInfoFactory = new SoftwareInformationFactory();
                    string strPathToApplication = softInfoFactory.Getsoftware(softwareItem.Id, softwareItem.ReleaseId, _strCul, _strCulForSMDF, _strRegionForSMDF).PathToApplication;
                    pathParam = GetValidAppPathAndParam(strPathToApplication);
                }
                if (!string.IsNullOrEmpty(appPath) && File.Exists(appPath))
                {
                    // These two IDs are started with no arguments and with the executable's own
                    // folder as the working folder.
                    if(softwareItem.Id.Equals("PELVOVAN3DPortal") || softwareItem.Id.Equals("PELVOVANTouchPortal"))
                    {
                        string appFolder = string.Empty;
                        if(appPath.Contains("\\"))
                        {
                            // The folder is everything before the last backslash, so "C:\A\b.exe"
                            // gives "C:\A". Without a backslash the folder stays empty.
                            int pathlastIndex = appPath.LastIndexOf("\\");
                            appFolder = appPath.Substring(0, pathlastIndex);
                        }
                        // The external-status flag is raised before the launch call and lowered
                        // after it returns.
                        ExternalStatus.SetExternalFlag(true);
                        VCCommonFunc.Instance.LaunchHighPrivilegeProgram(appPath, "", appFolder, true);
                        ExternalStatus.SetExternalFlag(false);
                    }
                    else if (appPath.Contains("VSNClient.exe"))
                    {
                        string appFolder = string.Empty;
                        if(appPath.Contains("\\"))
                        {
                            int pathlastIndex = appPath.LastIndexOf("\\");
                            appFolder = appPath.Substring(0, pathlastIndex);
                        }
                        ExternalStatus.SetExternalFlag(true);
                        // pathParam is empty unless the special-cased ID set it above.
                        VCCommonFunc.Instance.LaunchHighPrivilegeProgram(appPath, pathParam, appFolder, true);
                        ExternalStatus.SetExternalFlag(false);
                    }
                    else
                    {
                        ExternalStatus.SetExternalFlag(true);
                        // Other applications get the launch parameter worked out when the item was
                        // built, with an empty working folder.
                        VCCommonFunc.Instance.LaunchHighPrivilegeProgram(softwareItem.PathApplication, softwareItem.LaunchParameter, "", true);
                        ExternalStatus.SetExternalFlag(false);
                    }

                    if (_programFinishEvent != null)
                    {
                        // Invoke blocks this worker thread until the handlers, which take no
                        // arguments, have run on the UI thread.
                        AppCore.UIDispatcher.Invoke(new Action(() =>
                        {
                            _programFinishEvent();
                        })
                            , DispatcherPriority.DataBind);
                    }
                }//endif
            });
            launchAppThread.Start();
        }

        public bool LaunchHelpFile(SoftwareItem softItem)
        {
            bool ret = false;
            
            // Returns false without calling the help service when the help file is missing.
            // Otherwise it returns the service's own answer.
            string pathHelpFile = softItem.PathHelpFile;            
            if (!string.IsNullOrEmpty(pathHelpFile) && File.Exists(pathHelpFile))
            {
                // Learn APIs has launch help by CHM.
                int nMode = 0;
                ret = _iLaunchHelp.ShowHelp(pathHelpFile, nMode);
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        public bool HasMovieFile(SoftwareItem softItem)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(softItem.PathMovie) && File.Exists(softItem.PathMovie))
            {
                ret = true;
            }
            return ret;
        }

        #endregion ISoftwareManager Members

        #region PELVOVAN Care private methods
        private string ParseLearnXML(string strLearnxml, string strSMID)
        {
            // Returns the HelpLocation of the LearnItem element, but only when the XML's
            // LangRegion equals _strCul and its SMID equals strSMID. A missing file, a failed
            // load, a mismatch or any exception gives the empty string.
            string strPathHelpFile = string.Empty;
            try
            {
                if (File.Exists(strLearnxml))
                {
                    XMLWrapper lxmlWrapper = new XMLWrapper();
                    if (lxmlWrapper.LoadXmlFile(strLearnxml))
                    {
                        XMLWrapper lxmlWrapperChild = lxmlWrapper.FirstChild();
                        // The language is read from the first child element and the SMID from the
                        // LearnItem element, each by child name.
                        string strlangregion = lxmlWrapperChild.GetChildContent("LangRegion");
                        XMLWrapper lSoftwareInfo = lxmlWrapper.FindChild("LearnItem");

                        string strSMIDtmp = lSoftwareInfo.GetChildContent("SMID");
                        if (String.Equals(strlangregion, _strCul) && String.Equals(strSMIDtmp, strSMID))
                        {
                            string strHelpLocation = lSoftwareInfo.GetChildContent("HelpLocation");
                            if (!string.IsNullOrEmpty(strHelpLocation))
                            {
                                strPathHelpFile = strHelpLocation;
                            }
                        }
                    }                    
                }
            } 
            catch{}
            return strPathHelpFile;
        }

        public string GetMovieFilePath(SoftwareItem softItem)
        {
            return softItem.PathMovie;
        }

        //[S0315777] support unified installer.
        public string ParseVerificationPath(string strVerificationPath)
        {
            // "a;b" picks a on a 64-bit OS and b on a 32-bit OS, and any other number of segments
            // gives empty. The chosen text then goes through ReplacePathEnvironment. A null
            // argument throws here, so callers check for empty first.
            string strPathToVerificationFile = string.Empty;
            if (strVerificationPath.Contains(";"))
            {
                string[] values = strVerificationPath.Split(';');
                if (values != null && 2 == values.Length)
                {
                    strPathToVerificationFile = System.Environment.Is64BitOperatingSystem ? values[0] : values[1];
                }
            }
            else
            {
                strPathToVerificationFile = strVerificationPath;
            }
            strPathToVerificationFile = ReplacePathEnvironment(strPathToVerificationFile);
            return strPathToVerificationFile;
        }

        //[S0315777] support unified installer.
        public string GetLaunchParamter(string strPath)
        {
            // Returns the argument text that follows the executable in a command line, or empty
            // when there is none.
            string strLaunchParam = string.Empty;
            if (!string.IsNullOrEmpty(strPath))
            {
                if (strPath.Contains(";"))
                {
                    // With several segments, each quoted segment overwrites the result, so the
                    // last quoted one wins. The text after its last quote is kept untrimmed:
                    // "\"C:\a.exe\" /x" gives " /x". Unquoted segments are skipped.
                    string[] values = strPath.Split(';');
                    if (values != null)
                    {
                        foreach (string str in values)
                        {
                            string strCurrentApp = string.Empty;
                            string strCurrentLaunchParam = string.Empty;
                            //[S0391784] not support desktop short path.
                            if (str.Contains("\"") )
                            {
                                // "C:\Program Files (x86)\PELVOVAN Movie Story\Launcher.exe" /XML "C:\Program Files (x86)\PELVOVAN Movie Story\VMS_jp32.xml" /SET box0303_premium /START
                                int before = str.LastIndexOf("\"");
                                if(str.Length > before + 1)
                                {
                                    strLaunchParam = str.Substring(before + 1);
                                }
                            }
                        }
                    }
                }
                else if (strPath.Contains("\""))
                {
                    // For a single quoted path, the text after the closing quote of the path is
                    // returned. For example "\"C:\a\b.exe\" /min" gives "/min".
                    int idx = strPath.IndexOf("\"", strPath.IndexOf("\"") + 1);
                    // With a lone quote idx is -1, and the result stays empty.
                    if (idx != -1 && strPath.Length > idx + 1)
                    {
                        strLaunchParam = strPath.Substring(idx + 1).Trim();
                    }
                }
                else
                {
                    // For an unquoted single path, the arguments start five characters after
                    // ".exe", which skips the extension and one separator. So "C:\a\b.exe /min"
                    // gives "/min".
                    int startPos = strPath.LastIndexOf(".exe");
                    if (strPath.Length > startPos + 5)
                    {
                        strLaunchParam = strPath.Substring(startPos + 5);
                    }
                }
            }
            return strLaunchParam;
        }

        //[S0315777] support unified installer.
        public string GetValidAppPath(string strPath)
        {
            // Reduces a command line to the executable path alone, with %NAME% parts replaced. Any
            // exception gives the empty string.
            string strValidAppPath = string.Empty;            
            try
            {
                if (!string.IsNullOrEmpty(strPath))
                {
                    // Segments are split at ';'. A quoted segment's path is the text inside the
                    // quotes; an unquoted one is cut before its first " /" or " -" option marker.
                    if (strPath.Contains(";"))
                    {
                        string[] values = strPath.Split(';');
                        if (values != null)
                        {
                            foreach (string str in values)
                            {
                                string strCurrentApp = string.Empty;
                                string strCurrentLaunchParam = string.Empty;
                                if (str.Contains("\""))
                                {
                                    strCurrentApp = GetPathContainFromMarks(str);
                                }
                                else
                                {
                                    strCurrentApp = GetPathContainFromParam(str);
                                }
                                // Each of these branches resolves strCurrentApp through
                                // ReplacePathEnvironment and ends the loop, so the path from a
                                // single segment is returned.
                                if (System.Environment.Is64BitOperatingSystem && strCurrentApp.Contains("x86"))
                                {
                                    strValidAppPath = ReplacePathEnvironment(strCurrentApp);
                                    break;
                                }
                                else if (!System.Environment.Is64BitOperatingSystem && !strCurrentApp.Contains("x86"))
                                {
                                    strValidAppPath = ReplacePathEnvironment(strCurrentApp);
                                    break;
                                }
                                else if (System.Environment.Is64BitOperatingSystem && !strCurrentApp.Contains("x86"))
                                {
                                    strValidAppPath = ReplacePathEnvironment(strCurrentApp);
                                    break;
                                }
                                else if (!System.Environment.Is64BitOperatingSystem && strCurrentApp.Contains("x86"))
                                {
                                    strValidAppPath = ReplacePathEnvironment(strCurrentApp);
                                    break;
                                }

                            }
                        }
                    }
                    else
                    {   // [S0391784] for finding valid installer path, parameter is not preserved. 

                        string strCurrentApp = string.Empty;
                        // A single command keeps only its path: "\"C:\a\b.exe\" /min" gives
                        // C:\a\b.exe, and "C:\a\b.exe /min" gives the same.
                        if (strPath.Contains("\""))
                        {
                            strCurrentApp = GetPathContainFromMarks(strPath);
                        }
                        else
                        {
                            strCurrentApp = GetPathContainFromParam(strPath);
                        }
                        strValidAppPath = ReplacePathEnvironment(strCurrentApp);
                    }

                }
            }
            catch { }
            return strValidAppPath;
        }

        public string GetValidAppPathAndParam(string strPath)
        {
            // The value returned is the argument text in strCurrentParam. strValidAppPath and
            // strVSNAppPath are built alongside it but are not returned.
            string strValidAppPath = string.Empty;

            //[S0391784] special process for vsnclient.exe.
            string strCurrentParam = string.Empty;
            string strVSNAppPath = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(strPath))
                {
                    if (strPath.Contains(";"))
                    {
                        string[] values = strPath.Split(';');
                        if (values != null)
                        {
                            foreach (string str in values)
                            {
                                string strCurrentApp = string.Empty;
                                if (str.Contains("\""))
                                {
                                    strCurrentApp = GetPathContainFromMarks(str);
                                    // A quoted segment yields arguments only when it has " /" or "
                                    // -". GetParam then keeps the text from that slash or dash
                                    // onward, so "\"C:\a\c.exe\" /s" gives "/s".
                                    if(str.Contains(" /") || str.Contains(" -"))
                                    {
                                        strCurrentParam = GetParam(str);
                                    }
                                }
                                else
                                {
                                    strCurrentApp = GetPathContainFromParam(str);
                                    // Unquoted segments always go through GetParam, which returns
                                    // the whole segment when it has no marker.
                                    strCurrentParam = GetParam(str);
                                }

                                if (System.Environment.Is64BitOperatingSystem && strCurrentApp.Contains("x86"))
                                {
                                    strVSNAppPath = ReplacePathEnvironment(strCurrentApp);
                                    strValidAppPath = strVSNAppPath + " " + strCurrentParam;
                                    break;
                                }
                                else if (!System.Environment.Is64BitOperatingSystem && !strCurrentApp.Contains("x86"))
                                {
                                    strVSNAppPath = ReplacePathEnvironment(strCurrentApp);
                                    strValidAppPath = strVSNAppPath + " " + strCurrentParam;
                                    break;
                                }
                                else if (System.Environment.Is64BitOperatingSystem && !strCurrentApp.Contains("x86"))
                                {
                                    strVSNAppPath = ReplacePathEnvironment(strCurrentApp);
                                    strValidAppPath = strVSNAppPath + " " + strCurrentParam;
                                    break;
                                }
                                else if (!System.Environment.Is64BitOperatingSystem && strCurrentApp.Contains("x86"))
                                {
                                    strVSNAppPath = ReplacePathEnvironment(strCurrentApp);
                                    strValidAppPath = strVSNAppPath + " " + strCurrentParam;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without ';', GetParam is applied to the whole string, so a command with
                        // no marker comes back whole.
                        strCurrentParam = GetParam(strPath);
                        strVSNAppPath = ReplacePathEnvironment(strPath);
                    }
                }
            }
            catch { }
            return strCurrentParam;
        }

        //[S0315777] support unified installer.
        public string ReadVersion(string strPath)
        {
            // Tries three sources in order: the path as a file, then the path under the other
            // Program Files folder, then, only for paths with no Program Files part, the path as a
            // registry value. Any exception gives the empty string.
            string strVersion = string.Empty;
            try
            {
                // %ProgramFiles%
                string strNotWow6432Node = @"Program Files";
                // %ProgramFiles% (x86)
                string strWow6432Node = @"Program Files (x86)";

                if (!string.IsNullOrEmpty(strPath))
                {
                    strVersion = GetVersion(strPath);
                    // When the file is not found, the other Program Files folder is tried. For
                    // example "C:\Program Files\A\a.exe" is retried as "C:\Program Files
                    // (x86)\A\a.exe", and the reverse. "Program Files (x86)" also contains
                    // "Program Files", so this first branch skips it and leaves it to the next
                    // branch.
                    if (string.IsNullOrEmpty(strVersion) && strPath.Contains(strNotWow6432Node) && !strPath.Contains(strWow6432Node))
                    {
                        int iposOfProgramFiles = strPath.IndexOf(strNotWow6432Node);
                        if (iposOfProgramFiles != -1)
                        {
                            strPath = strPath.Replace(strNotWow6432Node, strWow6432Node);
                        }
                        strVersion = GetVersion(strPath);
                    }
                    else if (string.IsNullOrEmpty(strVersion) && strPath.Contains(strWow6432Node))
                    {
                        int iposOfProgramFiles = strPath.IndexOf(strWow6432Node);
                        if (iposOfProgramFiles != -1)
                        {
                            strPath = strPath.Replace(strWow6432Node, strNotWow6432Node);
                        }
                        strVersion = GetVersion(strPath);
                    }
                    else if (string.IsNullOrEmpty(strVersion))
                    {
                        // Reached only when the path contains neither Program Files name, which is
                        // how registry paths such as "HKLM\SOFTWARE\A\Version" arrive here. The
                        // version comes back through the out argument.
                        ReadRegistry(strPath, out strVersion);
                    }
                }
            }
            catch { }
            return strVersion;
        }

        //[S0315777] support unified installer.
        private string GetVersion(string strPath)
        {
            // Reads the file when it exists. Otherwise a "system32" folder in the path, matched in
            // any case, is swapped for "syswow64" and that file is tried, so
            // "C:\Windows\System32\a.dll" becomes "C:\Windows\syswow64\a.dll".
            string strCurrentVer = string.Empty;
            try
            {
                if (File.Exists(strPath))
                {
                    strCurrentVer = GetVersionfromFile(strPath);
                }
                else
                {
                    string strSYSTEM32 = "system32";
                    if (strPath.ToLowerInvariant().Contains(strSYSTEM32))
                    {
                        string strSysWOW64 = "syswow64";
                        int ipos = strPath.ToLowerInvariant().IndexOf(strSYSTEM32);
                        StringBuilder sb = new StringBuilder(strPath);
                        sb.Remove(ipos, strSYSTEM32.Length);
                        sb.Insert(ipos, strSysWOW64);
                        strPath = sb.ToString();
                    }
                    strCurrentVer = GetVersionfromFile(strPath);
                }
            }
            catch { }
            return strCurrentVer;
        }


        //[S0315777] support unified installer.
        private string GetVersionfromFile(string strPath)
        {
            // A file ending in ".txt" (case-sensitive) gives its first line as the version, and an
            // empty .txt gives null because ReadLine returns null at end of stream. Any other file
            // gives the product version from its version resource, or the file version when that
            // is empty. A missing file or any exception gives empty.
            string strCurrentVer = string.Empty;
            if (File.Exists(strPath))
            {
                try
                {
                    if (strPath.EndsWith(".txt"))
                    {
                        FileStream file = File.OpenRead(strPath);
                        StreamReader fReader = new StreamReader(file);
                        strCurrentVer = fReader.ReadLine();
                        fReader.Close();
                    }
                    else
                    {
                        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(strPath);

                        //productVersion format example "07.24.01.02" 
                        strCurrentVer = fileVersion.ProductVersion;
                        if (string.IsNullOrEmpty(strCurrentVer))
                        {
                            strCurrentVer = fileVersion.FileVersion;
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return strCurrentVer;
        }

        //[S0315777] support unified installer.
        public bool ReadRegistry(string strPath, out string keyValue)
        {
            // Splits "ROOT\sub\...\name" into a hive, a subkey and a value name, and writes the
            // string value into keyValue. Callers read keyValue, not the returned bool.
            var returnValue = false;
            keyValue = string.Empty;
            string strCurrentVer = string.Empty;
            RegistryKey regKey = null;
            RegistryHive regHive = Microsoft.Win32.RegistryHive.LocalMachine;
            string baseSubKey = string.Empty;
            string baseValue = string.Empty;
            try
            {
                // Example: "HKLM\SOFTWARE\A\App\Version" has five segments, giving root HKLM,
                // value name "Version" and subkey "SOFTWARE\A\App\". Paths with fewer than four
                // segments read nothing.
                string[] values = strPath.Split('\\');
                if (values != null && values.Length > 3)
                {
                    if (values[0] == HKLM || values[0] == HKEY_LOCAL_MACHINE)
                    {
                        regKey = Registry.LocalMachine;
                        regHive = Microsoft.Win32.RegistryHive.LocalMachine;
                    }
                    else if (values[0] == HKEY_USERS)
                    {
                        regKey = Registry.Users;
                        regHive = Microsoft.Win32.RegistryHive.Users;
                    }
                    else if (values[0] == HKEY_CURRENT_CONFIG)
                    {
                        regKey = Registry.CurrentConfig;
                        regHive = Microsoft.Win32.RegistryHive.CurrentConfig;
                    }
                    else if (values[0] == HKEY_CURRENT_USERS)
                    {
                        regKey = Registry.CurrentUser;
                        regHive = Microsoft.Win32.RegistryHive.CurrentUser;
                    }
                    else if (values[0] == HKEY_CLASSES_ROOT)
                    {
                        regKey = Registry.ClassesRoot;
                        regHive = Microsoft.Win32.RegistryHive.ClassesRoot;
                    }

                    int size = values.Length;
                    StringBuilder sb = new StringBuilder(strPath);
                    // Drops the root segment and the backslash after it from the working copy.
                    sb.Remove(0, values[0].Length + 1);
                    if (!string.IsNullOrEmpty(values[size - 1]))
                    {
                        baseValue = values[size - 1];
                        // LastIndexOf finds the trailing occurrence, so a value name that also
                        // appears earlier in the path is still cut from the end.
                        int ipos = sb.ToString().LastIndexOf(baseValue);
                        sb.Remove(ipos, baseValue.Length);
                    }
                    else
                    {
                        // A trailing backslash makes the last segment empty, so the segment before
                        // it becomes the value name: "HKLM\SOFTWARE\A\App\" reads value "App" from
                        // "SOFTWARE\A\".
                        baseValue = values[size - 2];
                        int ipos = sb.ToString().LastIndexOf(baseValue);
                        sb.Remove(ipos, baseValue.Length + 1);
                    }
                    baseSubKey = sb.ToString();
                }
                // Reading needs a known root, a non-empty subkey and a value name.
                if (regKey != null && !string.IsNullOrEmpty(baseSubKey) && !string.IsNullOrEmpty(baseValue))
                {
                    //Get Value
                    RegistryKey reader = regKey.OpenSubKey(baseSubKey, false);
                    if (reader != null)
                    {
                        // With "as string", a missing value or a non-string value such as a DWORD
                        // gives null.
                        keyValue = reader.GetValue(baseValue) as string;
                        reader.Close();
                    }
                    else
                    {
                        //[S0315777] 64bit OS has to check registry.
                        RegistryKey baseKey = RegistryKey.OpenBaseKey(regHive, RegistryView.Registry32);
                        reader = baseKey.OpenSubKey(baseSubKey, false);
                        if (reader != null)
                        {
                            keyValue = reader.GetValue(baseValue) as string;
                            reader.Close();
                        }
                    }
                }
                // If nothing was read and the subkey contains Wow6432Node in any case, that text
                // is removed and the key is opened again in regKey's view.
                string strWow6432Node = "wow6432node";
                if(string.IsNullOrEmpty(keyValue) && baseSubKey.ToLowerInvariant().Contains(strWow6432Node))
                {
                    int ipos = baseSubKey.ToLowerInvariant().IndexOf(strWow6432Node);
                    if (ipos != -1)
                    {
                        baseSubKey = baseSubKey.Remove(ipos, strWow6432Node.Length);
                    }
                    RegistryKey reader = regKey.OpenSubKey(baseSubKey, false);
                    if (reader != null)
                    {
                        keyValue = reader.GetValue(baseValue) as string;
                        reader.Close();
                    }
                }
            }
            catch { }
            return returnValue;
        }

        //[S0315777] support unified installer.
        /// <summary>
        /// Do the mapping from db to UI, Eg. "fr" => "fr_FR". 
        /// </summary>
        private void SetLocalizationParameters()
        {
            if (null != _localizationSupport)
            {
                // The culture name is put in underscore form, so "en-GB" becomes "en_GB". The
                // checks below run in order, and each one sees the changes made by the earlier
                // ones.
                _strCul = _localizationSupport.GetCurrentCultureName();
                _strCul = _strCul.Replace('-', '_');
                _strCulForSMDF = _strCul;
                // The region is kept exactly as the localization service gives it.
                _strRegionForSMDF = _localizationSupport.GetCurrentRegion();
                // For zh_CN, 
                if (String.Equals(_strCul, "zh_CN"))
                {
                    _strCul = "cns_CN";
                    _strCulForSMDF = "cns_CN";
                }

                // For zh_TW, 
                if (String.Equals(_strCul, "zh_TW"))
                {
                    _strCul = "cnt_TW";
                    _strCulForSMDF = "cnt_TW";
                }
                //For es_MX
                if (String.Equals(_strCul, "es_MX"))
                {
                    _strCul = "es_lat";
                    _strCulForSMDF = "es_lat";
                }
                //For cs_CZ
                if (String.Equals(_strCul, "cs_CZ"))
                {
                    _strCul = "cs";
                    _strCulForSMDF = "cs";
                }
                //For el_GR
                if (String.Equals(_strCul, "el_GR"))
                {
                    _strCul = "el";
                    _strCulForSMDF = "el";
                }
                //For hu_HU
                if (String.Equals(_strCul, "hu_HU"))
                {
                    _strCul = "hu";
                    _strCulForSMDF = "hu";
                }
                //For pl_PL
                if (String.Equals(_strCul, "pl_PL"))
                {
                    _strCul = "pl";
                    _strCulForSMDF = "pl";
                }
                //For sk_SK
                if (String.Equals(_strCul, "sk_SK"))
                {
                    _strCul = "sk";
                    _strCulForSMDF = "sk";
                }
                //For th_TH
                if (String.Equals(_strCul, "th_TH"))
                {
                    _strCul = "th";
                    _strCulForSMDF = "th";
                }
                //For tr_TR
                if (_strCul.StartsWith("tr"))
                {
                    _strCul = "tr";
                    _strCulForSMDF = "tr";
                }
                //For ro_RO
                if (_strCul.StartsWith("ro"))
                {
                    _strCul = "ro";
                    _strCulForSMDF = "ro";
                }
                //For bg_BG
                if (_strCul.StartsWith("bg"))
                {
                    _strCul = "bg";
                    _strCulForSMDF = "bg";
                }
                //For English 
                if (_strCul.StartsWith("en"))
                {
                    _strCul = "en_US";
                }
                //For French
                if (_strCul.StartsWith("fr"))
                {
                    _strCul = "fr_FR";
                }
                //For Spanish
                if (_strCul.StartsWith("es"))
                {
                    _strCul = "es_ES";
                }
            }
        }
        #endregion PELVOVAN Care private methods
        //[S0315777] support unified installer.
        public string ReplacePathEnvironment(string strPathApplication)
        {
            // Replaces one %NAME% span with a Program Files folder from the known-path service,
            // and may switch the result to the x86 folder. A null path or any exception gives the
            // empty string.
            string strPathEnv = string.Empty;
            try
            {
                if (strPathApplication.Contains("%"))
                {
                    // The name is the text between the first and last '%', so
                    // "%ProgramFiles(x86)%\A\a.exe" gives "ProgramFiles(x86)". With a single '%'
                    // the length is -1, Substring throws and the empty string is returned.
                    int first = strPathApplication.IndexOf('%');
                    int last = strPathApplication.LastIndexOf('%');

                    string strValue = string.Empty;
                    if (first != -1 && last != -1)
                    {
                        strValue = strPathApplication.Substring(first + 1, last - first - 1);
                    }

                    string strEnvValue = string.Empty;
                    // [S0350393] use PELVOVAN Care tool kit instead of own function
                    var knownFolders = AppCore.ApplicationService.GetInstanceOf<MiteVelToolkit.KnownPath.KnownPathManager>();
                    // Only a name containing "(x86)" can map to the x86 folder, and only on a
                    // 64-bit OS. Every other name maps to ProgramFilesForOS32Bit, whatever it
                    // says.
                    if (strValue.Contains("(x86)"))
                    {
                        if (System.Environment.Is64BitOperatingSystem)
                        {
                            strEnvValue = knownFolders.GetKnownPath(MiteVelToolkit.KnownPath.KnownPathManager.PathEnum.ProgramFilesX86);
                        }
                        else
                        {
                            strEnvValue = knownFolders.GetKnownPath(MiteVelToolkit.KnownPath.KnownPathManager.PathEnum.ProgramFilesForOS32Bit);
                        }
                    }
                    else
                    {
                        strEnvValue = knownFolders.GetKnownPath(MiteVelToolkit.KnownPath.KnownPathManager.PathEnum.ProgramFilesForOS32Bit);
                    }
                    strPathEnv = strPathApplication.Replace("%" + strValue + "%", strEnvValue);

                    // When the resolved file is missing under a plain Program Files path, the x86
                    // form is returned without checking that it exists.
                    if (!File.Exists(strPathEnv) && strPathEnv.Contains("Program Files") && !strPathEnv.Contains("Program Files (x86)"))
                    {
                        strPathEnv = strPathEnv.Replace("Program Files", "Program Files (x86)");
                    }
                }
                else
                {
                    string strWow64 = "(x86)";
                    // Without '%', a 32-bit OS has "(x86)" cut from the path, while on a 64-bit OS
                    // the path is kept as given. The same x86 fallback as above follows.
                    if (!System.Environment.Is64BitOperatingSystem && strPathApplication.Contains("x86"))
                    {
                        int iposWow64 = strPathApplication.IndexOf(strWow64);
                        strPathEnv = strPathApplication.Remove(iposWow64, strWow64.Length);
                    }
                    else
                    {
                        strPathEnv = strPathApplication;
                    }

                    if (!File.Exists(strPathEnv) && strPathEnv.Contains("Program Files") && !strPathEnv.Contains("Program Files (x86)"))
                    {
                        strPathEnv = strPathEnv.Replace("Program Files", "Program Files (x86)");
                    }
                }
            }
            catch { }
            return strPathEnv;
        }

        public string GetPathContainFromMarks(string PathContant)
        {
            // Returns the text between the first and last double quote: "\"C:\a\b.exe\" /min"
            // gives C:\a\b.exe. With a single quote, that quote is simply removed. Callers pass
            // only text containing a quote; with none, Remove(-1, 1) throws.
            string strPathContain = string.Empty;
            if (!string.IsNullOrEmpty(PathContant))
            {
                int first = PathContant.IndexOf("\"");
                int last = PathContant.LastIndexOf("\"");
                if (first == last)
                {
                    strPathContain = PathContant.Remove(first, 1);
                }
                if (last > first)
                {
                    strPathContain = PathContant.Substring(first + 1, last - first - 1);
                }
            }
            return strPathContain;
        }

        public string GetPathContainFromParam(string PathContant)
        {
            // Keeps the text before the first " /", or failing that before the first " -":
            // "C:\a\b.exe /min" gives "C:\a\b.exe". Text with neither marker, and null or empty
            // text, comes back unchanged.
            string strPathContain = string.Empty;
            strPathContain = PathContant;
            if (!string.IsNullOrEmpty(strPathContain))
            {
                if (PathContant.Contains(" /"))
                {
                    int first = strPathContain.IndexOf(" /");
                    strPathContain = strPathContain.Substring(0, first);
                }
                else if (PathContant.Contains(" -"))
                {
                    int first = strPathContain.IndexOf(" -");
                    strPathContain = strPathContain.Substring(0, first);
                }
            }
            return strPathContain;
        }

        public string GetParam(string PathContant)
        {
            // Keeps the text from the slash or dash of the first " /" (else " -") to the end:
            // "C:\a\b.exe /min -q" gives "/min -q". A " /" anywhere is preferred over an earlier "
            // -", and with no marker the whole input is returned.
            string strPathParam = string.Empty;
            strPathParam = PathContant;
            if (!string.IsNullOrEmpty(strPathParam))
            {
                if (PathContant.Contains(" /"))
                {
                    int first = PathContant.IndexOf(" /");
                    strPathParam = PathContant.Substring(first+1, strPathParam.Length - first-1);
                }
                else if (PathContant.Contains(" -"))
                {
                    int first = PathContant.IndexOf(" -");
                    strPathParam = PathContant.Substring(first+1, strPathParam.Length - first-1);
                }
            }
            return strPathParam;
        }
    }
}

/*
 * Works out which update packages from a server catalog apply to this machine, installs them on a
 * background thread, and writes the results to an XML report. GetPatchesByPriority downloads a
 * catalog named after the machine model and walks its Patch nodes. Each node is kept only if its
 * priority fits, no install marker exists for it under HKLM, its OS pattern and bitness match, and
 * its type rule passes: recent error-report bucket IDs from the event log for OCA, registry
 * comparisons for REG, or local file versions for FILE. Kept patches go into a static list.
 * UpdatePatchesAsync then downloads each patch, checks its CRC and digital signature, runs it
 * silently, writes the marker key, and reports through the UpdateProgressChanged and
 * UpdatePatchesCompleted events. Progress is divided by the static list's count, so
 * GetPatchesByPriority must run before UpdatePatchesAsync.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;

namespace SelfHeal
{
    /// <summary>
    /// The patch lists and the bucket dictionary are static, so every instance shares them, and
    /// each catalog scan by any instance replaces the results of the last.
    /// </summary>
    public class SelfHealClient
    {
        #region Variable Declarations

        /// <summary>
        /// Catalog Type attributes are upper-cased with the invariant culture and then matched
        /// against these three tags, so "reg" and "Reg" both select REG_TYPE.
        /// </summary>
        private const string FILE_TYPE = "FILE";
        private const string OCA_TYPE = "OCA";
        private const string REG_TYPE = "REG";

        /// <summary>
        /// Both paths are opened under HKLM, and the marker for an installed patch is a subkey
        /// named after its file name without ".exe" and without any leading path.
        /// </summary>
        private const string REGISTRY_PELVOVAN_UPDATE = @"SOFTWARE\Sony Corporation\PELVOVAN Updates\";
        private const string REGISTRY_64_PELVOVAN_UPDATE = @"SOFTWARE\Wow6432Node\Sony Corporation\PELVOVAN Updates\";

        /// <summary>
        /// These prefixes go in front of a catalog FileName that is not an http or https URL; the
        /// second is used only when the region value is 2031.
        /// </summary>
        private const string PATCH_PATH_US = "https://downloads.example/US/pc/";
        private const string PATCH_PATH_VOAP = "https://ap-downloads.example/downloads/";

        /// <summary>
        /// Both event types are raised from worker-side code: completion from the
        /// RunWorkerCompleted handler and progress from the download callback.
        /// </summary>
        public delegate void AsyncCompletedEventHandler(object sender, AsyncUpdatedEventArgs e);
        public delegate void UpdateProgressChangedEventHandler(object sender, UpdatedProgressChangedEventArgs e);

        /// <summary>
        /// Raised once per worker run with the success and failure counts, the final status and the
        /// patches installed in that run.
        /// </summary>
        public event AsyncCompletedEventHandler UpdatePatchesCompleted;
        /// <summary>
        /// Raised only while a handler is attached; the percentage covers the whole batch, not one
        /// file.
        /// </summary>
        public event UpdateProgressChangedEventHandler UpdateProgressChanged;

        /// <summary>
        /// These key fields are scratch state for a single Reg node: VerifyUpdate and
        /// ParseRegistryPath set them, and the Check*Value methods read them right after, so the
        /// checks must not run before both have set them.
        /// </summary>
        private RegistryKey _regKey = null; // Registry Key Root
        private string _keyPath = String.Empty;   // Registry Key Path
        private string _keyName = String.Empty;   // Registry Key Name
        private string _keyValue = String.Empty;  // Registry Key Value
        private string _keyOp = String.Empty;     // Registry Key Operator Used for Comparing
        private string _keyType = String.Empty;   // Registry Key Type (Dword, String, Version)

        /// <summary>
        /// Given to AsyncWeb.SetCredential for every patch download; GetUpdateFilePath sets them to
        /// an anonymous login with an empty password.
        /// </summary>
        private string _userName = string.Empty;
        private string _userPassword = String.Empty;

        /// <summary>
        /// Base URL of the catalog, picked by region; GetXmlFromServer adds the model name and
        /// ".xml" to it.
        /// </summary>
        private string _xmlFilePath = String.Empty;
        /// <summary>
        /// Local file the catalog is downloaded to, parsed from and deleted after parsing.
        /// </summary>
        private string _xmlFileName = String.Empty;

        /// <summary>
        /// Starts as the shared helper and is replaced by the two-argument SetLanguage; its
        /// CultureFolder picks the title language, and it also verifies signatures and launches
        /// installers.
        /// </summary>
        private VCCommonFunc _commFunc = VCCommonFunc.Instance;

        // All the available update packages
        private static List<Patch> _patchInforList = null;

        // Installed update packages
        private static List<Patch> _installedPatchesList = null;

        // For performance
        private static Dictionary<string, int> _bucketIdDict = null;

        // Background worker
        private BackgroundWorker _bw = null;

        // Current update package
        private Patch _patch = null;

        // Client status
        private StatusTag _status = StatusTag.Undefined;
        /// <summary>
        /// Moves to Error when the catalog download fails, InProgress when a worker starts,
        /// Canceled on cancel, and Error, Completed or Canceled when the worker finishes.
        /// </summary>
        public StatusTag CurrentStatus { get { return _status; } }

        // If Get Server's XML OK
        private bool _xmlGet = false;

        // Patches
        private int _installedUpdatesNumber = 0;
        /// <summary>
        /// Counted in bw_DoWork for each patch the worker tries to install, and passed on in the
        /// completion event arguments.
        /// </summary>
        private int _successInstallNum = 0;
        private int _failInstallNum = 0;

        // OS version parts
        private enum VersionPart
        {
            /// <summary>
            /// The numeric order has to match the dot-separated positions of a version string,
            /// because IsOSSame casts the index of each part straight to this enum.
            /// </summary>
            MAJOR,
            MINOR,
            BUILD,
            REVISION
        }

        #endregion Variable Declarations

        #region Public Methods
        /// <summary>
        ///  SelfHealClient constructor
        /// </summary>
        public SelfHealClient()
        {
            // Reads the region once here, so the catalog URL is fixed for the life of the
            // instance.
            GetUpdateFilePath();
        }

        /// <summary>
        /// Set client language
        /// </summary>
        /// <param name="languagePath"></param>
        /// <param name="cultureFolder"></param>
        public void SetLanguage(string languagePath, string cultureFolder)
        {
            // Later title lookups, signature checks and launches all go through this new helper,
            // not the shared one.
            _commFunc = 
                new VCCommonFunc(languagePath, false);

            _commFunc.CultureFolder = cultureFolder;
        }

        /// <summary>
        /// Set language
        /// </summary>
        /// <param name="cultureFolder"></param>
        public void SetLanguage(string cultureFolder)
        {
            // Changes only the culture on the current helper, so it must be called after any
            // two-argument SetLanguage call or it is lost.
            _commFunc.CultureFolder = cultureFolder;
        }

        /// <summary>
        /// Append suitable update to xml file
        /// </summary>
        /// <param name="updateHistoryList"></param>
        /// <returns></returns>
        public bool AppendResultToXml(List<SoftwareData> updateHistoryList, string path)
        {
            // Returns false without touching the file when the list is null or empty, when the
            // path is empty, or when loading, building or saving throws.
            bool isSuccessful = false;

            if (null != updateHistoryList 
                && updateHistoryList.Count > 0
                && !String.IsNullOrEmpty(path))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // The file must already exist and be well-formed XML, normally the report that
                    // CreateXMLToSaveResult wrote.
                    xmlDoc.Load(path);
                    foreach (SoftwareData update in updateHistoryList)
                    {
                        // Create new update element
                        XmlElement updateInfoElement = xmlDoc.CreateElement("Patch");
                        XmlAttribute attr = xmlDoc.CreateAttribute("Category");
                        XmlAttribute groupAttr = xmlDoc.CreateAttribute("Group");
                        XmlAttribute nameAttr = xmlDoc.CreateAttribute("Name");
                        XmlAttribute installedMethodAttr = xmlDoc.CreateAttribute("InstalledMethod");
                        XmlAttribute sizeAttr = xmlDoc.CreateAttribute("Size");
                        XmlAttribute statusAttr = xmlDoc.CreateAttribute("Status");
                        XmlAttribute errorCodeAttr = xmlDoc.CreateAttribute("ErrorCode");
                        XmlAttribute descriptionAttr = xmlDoc.CreateAttribute("Description");
                        XmlAttribute linkTextAttr = xmlDoc.CreateAttribute("LinkText");
                        XmlAttribute linkUrlAttr = xmlDoc.CreateAttribute("LinkUrl");
                        XmlAttribute installedAttr = xmlDoc.CreateAttribute("Installed");

                        // Transfer update object to xml node
                        string tmpName = update.Name;
                        int sIndex = -1;
                        // Keeps only the text after the last '/', so "a/b/fix.exe" is stored as
                        // "fix.exe", and a name without '/' is kept whole.
                        sIndex = tmpName.LastIndexOf(@"/");
                        if (-1 != sIndex)
                        {
                            tmpName = tmpName.Remove(0, sIndex + 1); 
                        }
                                              
                        // Category, Group and InstalledMethod are written using their ToString
                        // text.
                        attr.Value = update.Category.ToString();
                        groupAttr.Value = update.Group.ToString();
                        nameAttr.Value = tmpName;
                        installedMethodAttr.Value = update.InstalledMethod.ToString();
                        sizeAttr.Value = update.Size;
                        statusAttr.Value = update.Status;
                        errorCodeAttr.Value = update.ErrorCode;
                        descriptionAttr.Value = update.Description;
                        linkTextAttr.Value = update.LinkText;
                        // A null LinkUrl becomes an empty attribute, so every Patch element has
                        // the same eleven attributes.
                        if (null != update.LinkUrl)
                        {
                            linkUrlAttr.Value = update.LinkUrl.AbsoluteUri;
                        }
                        else
                        {
                            linkUrlAttr.Value = string.Empty;
                        }

                        // Writes year/month/day hour:minute, padding month, day, hour and minute
                        // to two digits, so month 3 and minute 5 become "03" and "05"; seconds are
                        // dropped.
                        string installedTime = String.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}", 
                                                             update.Installed.Year, 
                                                             update.Installed.Month, 
                                                             update.Installed.Day, 
                                                             update.Installed.Hour, 
                                                             update.Installed.Minute);
                        installedAttr.Value = installedTime;

                        // Append the attribute we've created to the element
                        updateInfoElement.Attributes.Append(attr);
                        updateInfoElement.Attributes.Append(groupAttr);
                        updateInfoElement.Attributes.Append(nameAttr);
                        updateInfoElement.Attributes.Append(installedMethodAttr);
                        updateInfoElement.Attributes.Append(sizeAttr);
                        updateInfoElement.Attributes.Append(statusAttr);
                        updateInfoElement.Attributes.Append(errorCodeAttr);
                        updateInfoElement.Attributes.Append(descriptionAttr);
                        updateInfoElement.Attributes.Append(linkTextAttr);
                        updateInfoElement.Attributes.Append(linkUrlAttr);
                        updateInfoElement.Attributes.Append(installedAttr);

                        // Takes the document's first node as the root and that node's first child
                        // as the report element, which is the MiteVel/SelfHealReport layout
                        // CreateXMLToSaveResult writes.
                        xmlDoc.ChildNodes[0].ChildNodes[0].AppendChild(updateInfoElement);
                    }
                    // The file is rewritten in place only after every entry has been added, so an
                    // exception partway through leaves it unchanged.
                    xmlDoc.Save(path);
                    isSuccessful = true;
                }
                catch
                {
                    // Do nothing
                }

            }
            return isSuccessful;
        }

        /// <summary>
        /// Save all the suitable update information to xml file
        /// </summary>
        /// <param name="updateHistoryList"></param>
        /// <returns></returns>
        public bool CreateXMLToSaveResult(List<SoftwareData> updateHistoryList, string path)
        {
            // Uses the same guards as AppendResultToXml, so an empty list writes no file at all
            // and leaves any earlier report alone.
            bool isSuccessful = false;

            if (null != updateHistoryList 
                && updateHistoryList.Count > 0
                && !String.IsNullOrEmpty(path))
            {
                try
                {
                    // XmlDataDocument derives from XmlDocument, and only XmlDocument features are
                    // used here.
                    XmlDataDocument xmlDoc = new XmlDataDocument();
                    // The report is a new file with a MiteVel root that holds one SelfHealReport
                    // element, the layout AppendResultToXml expects.
                    XmlElement miteVelElement = xmlDoc.CreateElement("MiteVel");
                    XmlElement selfUpdateElement = xmlDoc.CreateElement("SelfHealReport");
                    XmlAttribute titleAttr = xmlDoc.CreateAttribute("title");
                    XmlAttribute descriptionAttr = xmlDoc.CreateAttribute("description");

                    titleAttr.Value = "Installed updates";
                    descriptionAttr.Value = "These updates have been installed in your computer:";

                    selfUpdateElement.Attributes.Append(titleAttr);
                    selfUpdateElement.Attributes.Append(descriptionAttr);
                    xmlDoc.AppendChild(miteVelElement);
                    miteVelElement.AppendChild(selfUpdateElement);
                    // Reused for each entry and overwritten at the start of every loop pass.
                    string updateName = String.Empty;
                    foreach (SoftwareData update in updateHistoryList)
                    {
                        // Create new update element
                        XmlElement updateInfoElement = xmlDoc.CreateElement("Patch");
                        XmlAttribute attr = xmlDoc.CreateAttribute("Category");
                        XmlAttribute groupAttr = xmlDoc.CreateAttribute("Group");
                        XmlAttribute nameAttr = xmlDoc.CreateAttribute("Name");
                        XmlAttribute installedMethodAttr = xmlDoc.CreateAttribute("InstalledMethod");
                        XmlAttribute sizeAttr = xmlDoc.CreateAttribute("Size");
                        XmlAttribute statusAttr = xmlDoc.CreateAttribute("Status");
                        XmlAttribute errorCodeAttr = xmlDoc.CreateAttribute("ErrorCode");
                        XmlAttribute descriptionAttr2 = xmlDoc.CreateAttribute("Description");
                        XmlAttribute linkTextAttr = xmlDoc.CreateAttribute("LinkText");
                        XmlAttribute linkUrlAttr = xmlDoc.CreateAttribute("LinkUrl");
                        XmlAttribute installedAttr = xmlDoc.CreateAttribute("Installed");

                        // Transfer Information to XmlElement
                        updateName = update.Name;
                        int sIndex = -1;
                        sIndex = updateName.LastIndexOf(@"/");
                        if (-1 != sIndex)
                        {
                            updateName = updateName.Remove(0, sIndex + 1); 
                        }
                        
                        attr.Value = update.Category.ToString();
                        groupAttr.Value = update.Group.ToString();
                        nameAttr.Value = updateName;
                        installedMethodAttr.Value = update.InstalledMethod.ToString();
                        sizeAttr.Value = update.Size;
                        statusAttr.Value = update.Status;
                        errorCodeAttr.Value = update.ErrorCode;
                        descriptionAttr2.Value = update.Description;
                        linkTextAttr.Value = update.LinkText;
                        if (null != update.LinkUrl)
                        {
                            linkUrlAttr.Value = update.LinkUrl.AbsoluteUri;
                        }
                        else
                        {
                            linkUrlAttr.Value = String.Empty;
                        }
                        string installedTime = String.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}",
                                                             update.Installed.Year,
                                                             update.Installed.Month,
                                                             update.Installed.Day,
                                                             update.Installed.Hour,
                                                             update.Installed.Minute);
                        installedAttr.Value = installedTime;

                        // Append the attribute we've created to the element
                        updateInfoElement.Attributes.Append(attr);
                        updateInfoElement.Attributes.Append(groupAttr);
                        updateInfoElement.Attributes.Append(nameAttr);
                        updateInfoElement.Attributes.Append(installedMethodAttr);
                        updateInfoElement.Attributes.Append(sizeAttr);
                        updateInfoElement.Attributes.Append(statusAttr);
                        updateInfoElement.Attributes.Append(errorCodeAttr);
                        updateInfoElement.Attributes.Append(descriptionAttr2);
                        updateInfoElement.Attributes.Append(linkTextAttr);
                        updateInfoElement.Attributes.Append(linkUrlAttr);
                        updateInfoElement.Attributes.Append(installedAttr);

                        // Entries go under SelfHealReport in list order.
                        selfUpdateElement.AppendChild(updateInfoElement);
                    }
                    
                    // Save replaces any file already at the path; no XML declaration is added
                    // because none is created.
                    xmlDoc.Save(path);

                    isSuccessful = true;
                }
                catch
                {
                    // Do nothing
                }
            }

            return isSuccessful;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get patches xml file path 
        /// </summary>
        private void GetUpdateFilePath()
        {
            // The region value is compared against five codes; if none of them matches,
            // _xmlFilePath stays empty and the catalog URL becomes just the model name plus
            // ".xml".
            if ((int)VCCommonFunc.Instance.GetRegionEnumValue() == 5388) // VOU
            {
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOU;
            }
            else if ((int)VCCommonFunc.Instance.GetRegionEnumValue() == 2031) // VOAP
            {
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOAP;
            }
            else if ((int)VCCommonFunc.Instance.GetRegionEnumValue() == 4316) // VOJ
            {
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOJ;
            }
            else if ((int)VCCommonFunc.Instance.GetRegionEnumValue() == 4309) // VOE
            {
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOE;
            }
            else if ((int)VCCommonFunc.Instance.GetRegionEnumValue() == 2032) // VOC
            {
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOC;
            }

            // The catalog's local file name comes from the path manager, whatever the region.
            _xmlFileName = VCPathManager.VUUpdateFilePath;

            // Download credentials are fixed here and not changed anywhere else in the class.
            _userName = "anonymous";
            _userPassword = string.Empty;
        }

        /// <summary>
        /// Get patches
        /// </summary>
        /// <param name="p">Priority</param>
        /// <returns>Patches</returns>
        public Patch[] GetPatchesByPriority(Priority p)
        {
            // Initialize variables
            InitializeAvailability();

            // Get the latest XML from server
            bool isGetLatestXml = GetXmlFromServer(_xmlFilePath, _xmlFileName);
            // Once _xmlGet is set it is never cleared in this class, while a failed download sets
            // the status to Error.
            if (isGetLatestXml)
            {
                _xmlGet = true;
            }
            else
            {
                // Get latest xml failure, set the status to 'Error'
                _status = StatusTag.Error;
            }

            // Parse the XML file to get all the available updates 
            // whose priority is specified to 'pri'
            if (_xmlGet)
            {
                try
                {
                    // Load XML
                    XMLWrapper xmlWrapper = new XMLWrapper();
                    // Loads the just-downloaded catalog from the same local path GetXmlFromServer
                    // wrote to.
                    xmlWrapper.LoadXmlFile(_xmlFileName);

                    // Find first Patch node
                    XMLWrapper patchNode = xmlWrapper.FindChild("Patch");

                    // type, strPri and isNeedAll carry the per-call filter; strPri stays empty
                    // when every priority is wanted.
                    string type = String.Empty;
                    String strPri = String.Empty;
                    bool isNeedAll = false;

                    try
                    {
                        // Critical and Normal compare the node's Priority attribute with the enum
                        // name using case-sensitive Equals, so Normal keeps only nodes with
                        // Priority="Normal"; any other enum value turns filtering off.
                        if (p == Priority.Critical)
                        {
                            strPri = Priority.Critical.ToString();
                        }
                        else if (p == Priority.Normal)
                        {
                            strPri = Priority.Normal.ToString();
                        }
                        else
                        {
                            // Need all updates
                            isNeedAll = true;
                        }

                        // Walks sibling nodes until NextSibling returns null; an exception from a
                        // malformed node ends the whole walk, and the patches collected so far are
                        // kept.
                        while (null != patchNode)
                        {
                            // Filter by priority
                            if (patchNode.GetAttrValue("Priority").Equals(strPri) || isNeedAll)
                            {
                                // Get patch type
                                type = GetTypeOfNode(patchNode);

                                // A missing Type or one that is not OCA, REG or FILE leaves type
                                // empty or null, and the node is skipped.
                                if (!String.IsNullOrEmpty(type))
                                {
                                    // Verify patch
                                    VerifyUpdate(type, patchNode);
                                }
                            }

                            // Find next Patch node
                            patchNode = patchNode.NextSibling();
                        }
                    }
                    catch
                    {
                        // Do nothing
                    }
                }
                catch
                {
                    // Do nothing
                }
           }

            // Delete the old XML file
            try
            {
                // The local catalog is deleted whether or not parsing worked, so each call
                // downloads it again.
                if (File.Exists(_xmlFileName))
                {
                    File.Delete(_xmlFileName);
                }
            }
            catch
            {
                // Do nothing
            }

            // Return all the suitable patches 
            return _patchInforList.ToArray();
        }

        /// <summary>
        /// Get num of patches by priority
        /// </summary>
        /// <param name="p">Priority</param>
        /// <returns>Num of patches</returns>
        public int GetNumOfPatchesByPriority(Priority p)
        {
            // Each call runs a full download and scan through GetPatchesByPriority, which also
            // replaces the shared patch list.
            int num = 0;
            var patches = GetPatchesByPriority(p);
            if (patches != null)
            {
                num = patches.Length;
            }
            return num;
        }

        /// <summary>
        /// Update patches async
        /// </summary>
        /// <param name="patches">Patches</param>
        public void UpdatePatchesAsync(Patch[] patches)
        {
            // A null or empty array is ignored without changing the status or raising any event.
            if (null != patches && patches.Length > 0)
            {
                try
                {
                    // Create backgroundworker object
                    if (_bw == null || !_bw.IsBusy)
                        CreateBackgroundworker();

                    // Start update!
                    if (!_bw.IsBusy)
                    {
                        // If the worker is still busy, this call does nothing and the new patches
                        // are not queued; when it is idle a new worker is created, with fresh
                        // handlers for the run.
                        _status = StatusTag.InProgress;
                        _bw.RunWorkerAsync(patches);
                    }
                }
                catch
                {
                    // Only exceptions thrown while creating or starting the worker get here;
                    // failures inside the run are reported in the completion event.
                    _status = StatusTag.Error;
                }
            }
        }

        /// <summary>
        /// Cancel update work for self healn
        /// </summary>
        public void CancelAsync()
        {
            // Does nothing if no worker has been created yet.
            if (null != _bw)
            {
                if (_bw.WorkerSupportsCancellation)
                {
                    _bw.CancelAsync();
                    // The status is set before the worker has stopped; the completion handler
                    // later overwrites it from e.Cancelled, which may come out as Completed if the
                    // request arrived after the last patch was checked.
                    _status = StatusTag.Canceled;
                }
            }
        }

        /// <summary>
        /// Get latest patch xml from server
        /// </summary>
        /// <param name="xmlUpdateUrl"></param>
        /// <param name="updateFileName"></param>
        /// <returns></returns>
        private bool GetXmlFromServer(string xmlUpdateUrl, string updateFileName)
        {
            // Returns false when the model name cannot be read or the download does not return
            // RET_OK.
            bool isOK = false;

            string model = String.Empty;
            SystemInformationWrapper systemInfo = SystemInformationWrapper.Instance;
            if (systemInfo.GetModelName(ref model))
            {
                // The URL is the base plus model plus ".xml", so model "ABC" under base "X/" gives
                // "X/ABC.xml".
                StringBuilder sb = new StringBuilder(xmlUpdateUrl);
                sb.Append(model);
                sb.Append(".xml");
                string url = sb.ToString();

                AsyncWeb aw = new AsyncWeb();
                int ret = (int)AsyncWeb.ErrorCode.RET_ERR;

                // An old catalog file is removed first so a failed download cannot leave stale
                // data to be parsed; if the folder is missing it is created instead.
                if (Directory.Exists(VCPathManager.SelfHealFolderPath))
                {
                    if (File.Exists(updateFileName))
                    {
                        File.Delete(updateFileName);
                    }
                }
                else
                {
                    Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
                }

                // Download returns an AsyncWeb error code, and only RET_OK counts as success.
                ret = aw.Download(url, updateFileName);

                if (ret == (int)AsyncWeb.ErrorCode.RET_OK)
                {
                    isOK = true;
                }
            }
            return isOK;
        }

        /// <summary>
        /// Initialize available static objects.
        /// </summary>
        private void InitializeAvailability()
        {
            // Both static lists are cleared rather than replaced, so arrays already returned by
            // ToArray keep their contents, but the list objects themselves are reused.
            if (null == _patchInforList)
            {
                _patchInforList = new List<Patch>();
            }
            else
            {
                _patchInforList.Clear();
            }

            if (null == _installedPatchesList)
            {
                _installedPatchesList = new List<Patch>();
            }
            else
            {
                _installedPatchesList.Clear();
            }
        }

        /// <summary>
        /// Get type of node
        /// </summary>
        /// <param name="patchNode"></param>
        /// <returns></returns>
        private string GetTypeOfNode(XMLWrapper patchNode)
        {
            // A missing Type attribute is returned unchanged as null or empty, and the caller
            // skips it; a known tag comes back in its canonical upper-case form.
            string type = patchNode.GetAttrValue("Type");
            if (!String.IsNullOrEmpty(type))
            {
                switch (type.ToUpper(CultureInfo.InvariantCulture))
                {
                    case OCA_TYPE:
                        type = OCA_TYPE;
                        break;
                    case REG_TYPE:
                        type = REG_TYPE;
                        break;
                    case FILE_TYPE:
                        type = FILE_TYPE;
                        break;
                    default:
                        type = null;   // Type is not matched
                        break;
                }
            }
            return type;
        }

        /// <summary>
        /// Verify the update is suitable
        /// </summary>
        /// <param name="type"></param>
        /// <param name="patchNode"></param>
        /// <returns></returns>
        private void VerifyUpdate(string type, XMLWrapper patchNode)
        {
            // IsUpdateMatching runs first, so already-installed and wrong-OS patches never reach
            // the type checks below.
            bool isToInstall = false;
            if (IsUpdateMatching(patchNode))
            {
                switch (type)
                {
                    // OCA type
                    case OCA_TYPE:
                        {               
                            // The window runs from 30 days before now up to now, but
                            // InitializeBucketDictionary only reads the log while its dictionary
                            // is null, so the first OCA patch fixes the window until bw_DoWork
                            // clears it.
                            int days = 30;  // default 30 days
                            DateTime endTime = DateTime.Now;
                            TimeSpan timeSpan = new TimeSpan(days, 0, 0, 0);
                            InitializeBucketDictionary(endTime.Subtract(timeSpan), DateTime.Now);

                            // Check whether the OCA file exists in local machine
                            try
                            {
                                XMLWrapper bucketNode = patchNode.FindChild("Bucket");
                                // OCA is an OR test: the patch is chosen as soon as any Bucket ID
                                // was seen in the window, and the loop stops there.
                                while ((null != bucketNode) && !isToInstall)
                                {
                                    try
                                    {
                                        string eventId = bucketNode.GetAttrValue("ID");
                                        if (_bucketIdDict.ContainsKey(eventId))
                                        {
                                            isToInstall = true;
                                        }
                                    }
                                    catch
                                    {
                                        // Do nothing
                                    }

                                    // The loop only advances while nothing has matched, which is
                                    // what ends it once isToInstall turns true.
                                    if (!isToInstall)
                                    {
                                        bucketNode = bucketNode.NextSibling();
                                    }
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }
                            break;
                        }
                    // RegKey type
                    case REG_TYPE:
                        {
                            try
                            {
                                // REG is an AND test that starts as true: every Reg node has to
                                // pass, the first failure ends the loop, and a patch with no Reg
                                // child at all is chosen.
                                isToInstall = true;

                                XMLWrapper regNode = patchNode.FindChild("Reg");

                                while ((null != regNode) && isToInstall)
                                {
                                    // Get all registry informatiion
                                    try
                                    {
                                        string keyPath = regNode.GetAttrValue("Path");
                                        // These shared fields must be set before ParseRegistryPath
                                        // and the Check*Value calls, because those methods read
                                        // them instead of taking parameters.
                                        _keyType = regNode.GetAttrValue("Type");
                                        _keyOp = regNode.GetAttrValue("Operator");
                                        _keyName = regNode.GetAttrValue("Key");
                                        _keyValue = regNode.GetAttrValue("Value");

                                        // Parse Registry information
                                        if (ParseRegistryPath(keyPath))
                                        {
                                            // Type names are matched case-sensitively, and an
                                            // unknown type fails the whole patch.
                                            switch (_keyType)
                                            {
                                                case "Version":
                                                    isToInstall = CheckVersionValue();
                                                    break;
                                                case "REG_SZ":
                                                    isToInstall = CheckStringValue();
                                                    break;
                                                case "REG_DWORD":
                                                    isToInstall = CheckDwordValue();
                                                    break;
                                                default:
                                                    isToInstall = false;
                                                    break;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // Do nothing
                                    }

                                    // Advancing only on success stops the loop at the first
                                    // failing node and leaves that result in place.
                                    if (isToInstall)
                                    {
                                        regNode = regNode.NextSibling();
                                    }
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }
                            break;
                        }
                    // File Type
                    case FILE_TYPE:
                        {
                            // FILE is an OR test: the first File node whose file exists and whose
                            // version comparison passes chooses the patch; missing files are
                            // skipped.
                            string opt = string.Empty;
                            try
                            {
                                XMLWrapper fileNode = patchNode.FindChild("File");

                                while ((null != fileNode) && !isToInstall)
                                {
                                    try
                                    {
                                        string filePath = fileNode.GetAttrValue("Path");
                                        if (File.Exists(filePath))
                                        {
                                            opt = fileNode.GetAttrValue("Operator");
                                            string fileVersion = fileNode.GetAttrValue("Version");

                                            // FileVersion is the version resource string; if it or
                                            // the catalog Version is not two to four numeric
                                            // parts, the Version constructor throws and only this
                                            // node is skipped.
                                            FileVersionInfo localFileVerInfo = FileVersionInfo.GetVersionInfo(filePath);
                                            
                                            Version xmlVersion = new Version(fileVersion);
                                            Version pcVersion = new Version(localFileVerInfo.FileVersion);

                                            // The operator is passed as written, so a missing or
                                            // unknown Operator falls through to the LE default in
                                            // CheckVersionValue.
                                            if (CheckVersionValue(opt, pcVersion, xmlVersion))
                                            {
                                                isToInstall = true;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // Do nothing
                                    }

                                    if (!isToInstall)
                                    {
                                        fileNode = fileNode.NextSibling();
                                    }
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // Add this patch to the list
            if (isToInstall)
            {
                // Matching here still does not guarantee the patch is added, because
                // AddPatchInstallerToList can drop it.
                AddPatchInstallerToList(patchNode);
            }
        }

        /// <summary>
        /// Add a patch to patch list
        /// </summary>
        /// <param name="patchNode"></param>
        private void AddPatchInstallerToList(XMLWrapper patchNode)
        {
            try
            {
                // FileName may be a full http(s) URL or a name relative to the regional download
                // base.
                string updatePath = patchNode.GetAttrValue("FileName");
                string crcVal = patchNode.GetAttrValue("CRC");
                string priVal = patchNode.GetAttrValue("Priority");
                string fileUrl = String.Empty;

                // Check whether the update is url
                bool isUrl = false;
                try
                {
                    Uri uri = new Uri(updatePath);

                    // FTP locations are dropped. Only http and https count as a full URL; anything
                    // else, including text that is not a URI, is treated as a relative name and gets
                    // the regional base path in front.
                    if (uri.Scheme == Uri.UriSchemeFtp)
                    {
                        return;
                    }
                    else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        isUrl = true;
                    }
                }
                catch
                {
                    isUrl = false;
                }

                if (!isUrl)
                {
                    // Only region value 2031 uses the second base; every other region uses the
                    // first one.
                    if ((int)MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetRegionEnumValue() == 2031) // VOAP
                    {
                        updatePath = PATCH_PATH_VOAP + updatePath;
                    }
                    else // US
                    {
                        updatePath = PATCH_PATH_US + updatePath;
                    }
                }

                // fileUrl keeps the full download URL, and the name after the last '/' becomes the
                // local file name, so "B/dir/fix.exe" gives "fix.exe".
                fileUrl = updatePath;
                int nNameIndex = 0;
                nNameIndex = updatePath.LastIndexOf('/');
                string pathName = updatePath.Substring(nNameIndex+1, updatePath.Length-nNameIndex-1);
                updatePath = pathName;

                // The name later becomes both a folder and a file under the self-heal folder, so
                // names with path separators, invalid characters, or only dots and spaces are
                // dropped here.
                if (!IsPlainFileName(updatePath))
                {
                    return;
                }

                // Duplicates are detected by local file name alone, so when two catalog entries
                // share a name only the first is kept.
                foreach (Patch pch in _patchInforList)
                {
                    if (updatePath == pch.FileName)
                    {
                        return; // Has exist already
                    }
                }

                // Get the suitable language title
                string title = String.Empty;
                // The title is read from the Title child named after the current culture folder,
                // then from "en-US", and if both are empty the file name is used.
                XMLWrapper titleNode = patchNode.FindChild("Title");
                if (null != titleNode)
                {
                    string cultureFolder = _commFunc.CultureFolder;
                    title = titleNode.GetChildContent(cultureFolder);
                    if (String.IsNullOrEmpty(title))
                    {
                        title = titleNode.GetChildContent("en-US");
                    }
                }
                if (String.IsNullOrEmpty(title))
                {
                    title = updatePath;
                }

                // Add to the patch list
                if (!String.IsNullOrEmpty(updatePath))
                {
                    // The arguments are title, local file name, full URL, CRC text and priority
                    // text, in that order.
                    _patchInforList.Add(new Patch(title,
                                                  updatePath,
                                                  fileUrl,
                                                  crcVal,
                                                  priVal));
                }
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Judge if the patch can be installed in this machine
        /// </summary>
        /// <param name="patchNode"></param>
        /// <returns></returns>
        private bool IsUpdateMatching(XMLWrapper patchNode)
        {
            // Any exception, such as a missing FileName, makes the patch count as not matching.
            bool isMatch = false;

            try
            {
                // Only the last path segment is used, so the marker lookup uses the same name that
                // CreatePELVOVANRegKey writes.
                string updatePath = patchNode.GetAttrValue("FileName");

                int nNameIndex = -1;
                nNameIndex = updatePath.LastIndexOf(@"/");
                if (-1 != nNameIndex)
                {
                    updatePath = updatePath.Remove(0, nNameIndex + 1);
                }         

                // judge if the update had been installed into the machine before
                if (!IsPELVOVANRegKeyExisting(updatePath))
                {
                    // OS holds an exact version or a pattern with '*', and Arch holds "32" or
                    // "64".
                    string osVer = patchNode.GetAttrValue("OS");
                    string osArch = patchNode.GetAttrValue("Arch");

                    if (IsOSSame(osVer, osArch)) // Judge if the OS Version is same
                    {
                        isMatch = true;
                    }
                }
            }
            catch
            {
                // Do nothing
            }

            return isMatch;
        }

        /// <summary>
        /// Compare the OS version of the patch with the OS version of the user's OS
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        private bool IsOSSame(string version, string platform)
        {
            // Machine bitness is 64 or 32, and an Arch value that does not parse becomes -1, which
            // never matches.
            bool retVal = false;
            int nOS = (Environment.Is64BitOperatingSystem) ? 64 : 32;
            int nOstype = -1;

            try
            {
                nOstype = Int32.Parse(platform, CultureInfo.InvariantCulture);
            }
            catch
            {
                nOstype = -1;
            }

            // When bitness matches, the result starts as true and the version checks can only turn
            // it false.
            if (nOstype == nOS)
            {
                retVal = true;

                // Judge if OS version matches
                if (-1 == version.IndexOf('*'))
                {
                    // Without '*' the whole Version must equal the OS version, including parts
                    // that are left out, so "6.1" does not match an OS reporting 6.1.7601 because
                    // an absent build compares lower.
                    Version vOS = new Version(version);
                    if (!(0 == vOS.CompareTo(Environment.OSVersion.Version)))
                    {
                        retVal = false;
                    }
                }
                else
                {
                    // With a wildcard each part is checked against its position and '*' parts are
                    // skipped, so "10.0.*" matches any build of 10.0, and parts after the fourth
                    // are ignored.
                    char[] tokenArray = {'.'};
                    string[] verStr = version.Split(tokenArray);
                    Version osVer = Environment.OSVersion.Version;
                    for (int i = 0; i < verStr.Length; ++i)
                    {
                        if ("*" != verStr[i])
                        {
                            switch ((VersionPart)i)
                            {
                                case VersionPart.MAJOR:
                                    if (!(IsStringEqualNumber(verStr[i], osVer.Major)))
                                    {
                                        retVal = false;
                                    }
                                    break;
                                case VersionPart.MINOR:
                                    if (!(IsStringEqualNumber(verStr[i], osVer.Minor)))
                                    {
                                        retVal = false;
                                    }
                                    break;
                                case VersionPart.BUILD:
                                    if (!(IsStringEqualNumber(verStr[i], osVer.Build)))
                                    {
                                        retVal = false;
                                    }
                                    break;
                                case VersionPart.REVISION:
                                    if (!(IsStringEqualNumber(verStr[i], osVer.Revision)))
                                    {
                                        retVal = false;
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Stops at the first part that does not match.
                            if (false == retVal)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// A part that is not an integer makes the comparison false instead of throwing, so a
        /// pattern like "6.x" never matches.
        /// </summary>
        private bool IsStringEqualNumber(string strNum, int number)
        {
            bool isEqual = false;
            
            try
            {
                int tmpNum = Int32.Parse(strNum, CultureInfo.InvariantCulture);
                if (tmpNum == number)
                {
                    isEqual = true;
                }
            }
            catch
            {
                // Do nothing
            }

            return isEqual;
        }

        private bool CheckVersionValue(string keyOpt, Version pcVersion, Version xmlVersion)
        {
            bool isToInstall = false;
            try
            {
                switch (keyOpt)
                {
                    case "LT":
                        if (pcVersion < xmlVersion)
                        {
                            isToInstall = true;
                        }
                        break;
                    case "GT":
                        if (pcVersion > xmlVersion)
                        {
                            isToInstall = true;
                        }
                        break;
                    case "GE":
                        if (pcVersion >= xmlVersion)
                        {
                            isToInstall = true;
                        }
                        break;
                    case "EQ":
                        if (pcVersion == xmlVersion)
                        {
                            isToInstall = true;
                        }
                        break;
                    default: // LE
                        if (pcVersion <= xmlVersion)
                        {
                            isToInstall = true;
                        }
                        break;
                }
            }
            catch
            {
                // Do nothing
            }

            return isToInstall;
        }

        /// <summary>
        /// InitializeBucketDictionary
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private void InitializeBucketDictionary(DateTime start, DateTime end)
        {
            // The event log is read only while the dictionary is null; bw_DoWork sets it back to
            // null so the next scan reads it again.
            if (null == _bucketIdDict)
            {
                _bucketIdDict = new Dictionary<string, int>();
                try
                {
                    // wevtutil queries the Application log, newest first, for event ID 1001, with
                    // XML output.
                    string cmdLine = "qe Application /rd:true /f:xml /q:*[System[EventID=1001]]";
                    // The output is a series of Event elements with no single root, so it is
                    // wrapped in one to make it loadable.
                    string strXML = _commFunc.LaunchProgramForBackup("wevtutil", cmdLine, String.Empty, true);
                    strXML = "<rootNode>" + strXML + "</rootNode>";

                    XMLWrapper xmlWrapper = new XMLWrapper();
                    if (xmlWrapper.LoadXml(strXML))
                    {
                        XMLWrapper rootNode = xmlWrapper.FirstChild();
                        while (null != rootNode)
                        {
                            try
                            {
                                XMLWrapper systemNode = rootNode.FindChild("System");
                                XMLWrapper providerNode = systemNode.FindChild("Provider");
                                string providerName = providerNode.GetAttrValue("Name");

                                // Only events from this provider count as error reports; other
                                // 1001 events are skipped.
                                if (providerName == "Windows Error Reporting")
                                {
                                    XMLWrapper timeNode = systemNode.FindChild("TimeCreated");
                                    string time = timeNode.GetAttrValue("SystemTime");

                                    // Only the first ten characters are kept, the year-month-day
                                    // part of SystemTime, so the time of day is dropped before
                                    // parsing.
                                    if (time.Length > 10)
                                    {
                                        time = time.Remove(10);
                                    }
                                    // cTime is midnight of the event day while start keeps the
                                    // current time of day, so the earliest calendar day of the
                                    // window fails the start test and only later days count.
                                    DateTime cTime = DateTime.ParseExact(time, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-US"));
                                    if (start <= cTime && cTime <= end)
                                    {
                                        XMLWrapper eventdataNode = rootNode.FindChild("EventData");

                                        // The first EventData child is used as the bucket ID, and
                                        // the dictionary counts how often each ID appears.
                                        string id = eventdataNode.GetChildContentByIndex(0);

                                        if (_bucketIdDict.ContainsKey(id))
                                        {
                                            _bucketIdDict[id] = _bucketIdDict[id] + 1;
                                        }
                                        else
                                        {
                                            _bucketIdDict.Add(id, 1);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }

                            rootNode = rootNode.NextSibling();
                        }
                    }
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Parse registry path
        /// </summary>
        /// <returns></returns>
        private bool ParseRegistryPath(string path)
        {
            // Leading backslashes are removed first, so "\HKLM\SOFTWARE\X" is read as root "HKLM"
            // with subpath "SOFTWARE\X".
            bool isParseFine = true;

            int nIndexSep = path.IndexOf('\\');
            while (0 == nIndexSep)
            {
                path = path.Substring(1);
                nIndexSep = path.IndexOf('\\');
            }

            // An empty path goes to the else branch and returns false with no root key.
            if (0 != nIndexSep && path.Length > 0)
            {
                string rootKeyName = path.Substring(0, nIndexSep);
                // Root names are matched case-insensitively in full or short form, and an unknown
                // root returns false.
                switch (rootKeyName.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "HKEY_CLASSES_ROOT": // Fallthrough
                    case "HKCR":
                        _regKey = Registry.ClassesRoot;
                        break;
                    case "HKEY_CURRENT_CONFIG": // Fallthrough
                    case "HKCC":
                        _regKey = Registry.CurrentConfig;
                        break;
                    case "HKEY_CURRENT_USER": // Fallthrough
                    case "HKCU":
                        _regKey = Registry.CurrentUser;
                        break;
                    case "HKEY_LOCAL_MACHINE": // Fallthrough
                    case "HKLM":
                        _regKey = Registry.LocalMachine;
                        break;
                    case "HKEY_USERS": // Fallthrough
                    case "HKU":
                        _regKey = Registry.Users;
                        break;
                    default:
                        // The parsed predefined key is wrong
                        _regKey = null;
                        isParseFine = false;
                        break;
                }
                // The subpath is stored even when the root is unknown, but the caller ignores it
                // because the method returns false.
                _keyPath = path.Substring(nIndexSep + 1);
            }
            else
            {
                _regKey = null;
                _keyPath = String.Empty;
                isParseFine = false;
            }

            return isParseFine;
        }

        /// <summary>
        /// Get registry string value
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetRegistryKeyString(string path)
        {
            // Returns empty when the subkey is missing or anything throws, and null when the value
            // is missing or is not a string.
            string retVal = String.Empty;

            try
            {
                RegistryKey key = _regKey.OpenSubKey(path);
                if (null != key)
                {
                    retVal = key.GetValue(_keyName) as string;
                }
            }
            catch
            {
                // Do nothing
            }

            return retVal;
        }

        /// <summary>
        /// Get registry value version
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Version GetRegistryKeyVersion(string path)
        {
            // A null, empty or non-numeric registry string leaves the result null.
            string strVersion = GetRegistryKeyString(path);
            Version vVersion = null;
            try
            {
                vVersion = new Version(strVersion);
            }
            catch
            {
                // Do nothing
            }
            return vVersion;
        }

        /// <summary>
        /// Get registry dword value
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private uint GetRegistryKeyDword(string path)
        {
            // Returns 0 when the subkey is missing, the value is missing, or a string value does
            // not parse, so a missing value compares as 0.
            uint nRetVal = 0;

            try
            {
                RegistryKey key = _regKey.OpenSubKey(path);
                if (null != key)
                {
                    object value = key.GetValue(_keyName);
                    if (value is int)
                    {
                        // A DWORD comes back from the registry as int, and the unchecked cast
                        // keeps its bits, so -1 becomes 4294967295.
                        nRetVal = unchecked((uint)(int)value);
                    }
                    else
                    {
                        string strVal = value as string;
                        // A string value is parsed as unsigned decimal, so hexadecimal text fails
                        // and gives 0.
                        nRetVal = UInt32.Parse(strVal, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch
            {
                // Do nothing
            }

            return nRetVal;
        }

        /// <summary>
        /// CheckStringValue
        /// </summary>
        /// <returns></returns>
        private bool CheckStringValue()
        {
            bool ret = false;
            try
            {
                string pcVal = GetRegistryKeyString(_keyPath);
                // Ordinal comparison is by character code, so "B" compared with "A" under GT gives
                // true; a null registry value sorts before any non-null string.
                int cmp = String.Compare(pcVal, _keyValue, StringComparison.Ordinal);
                switch (_keyOp)
                {
                    case "LE":
                        if (cmp <= 0)
                        {
                            ret = true;
                        }
                        break;
                    case "LT":
                        if (cmp < 0)
                        {
                            ret = true;
                        }
                        break;
                    case "GT":
                        if (cmp > 0)
                        {
                            ret = true;
                        }
                        break;
                    case "GE":
                        if (cmp >= 0)
                        {
                            ret = true;
                        }
                        break;
                    case "EQ":
                        if (cmp == 0)
                        {
                            ret = true;
                        }
                        break;
                    // Unlike the file-version check, an unknown operator here fails the test
                    // instead of meaning LE.
                    default:
                        break;
                }
            }
            catch
            {
                // Do nothing
            }
            return ret;
        }

        /// <summary>
        /// CheckDwordValue
        /// </summary>
        /// <returns></returns>
        private bool CheckDwordValue()
        {
            bool ret = false;
            try
            {
                uint pcVal = GetRegistryKeyDword(_keyPath);
                // The catalog value must be unsigned decimal; otherwise Parse throws and the check
                // returns false.
                uint xmlVal = UInt32.Parse(_keyValue, CultureInfo.InvariantCulture);
                switch (_keyOp)
                {
                    case "LE":
                        if (pcVal <= xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "LT":
                        if (pcVal < xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "GT":
                        if (pcVal > xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "GE":
                        if (pcVal >= xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "EQ":
                        if (pcVal == xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // Do nothing
            }
            return ret;
        }

        /// <summary>
        /// CheckVersionValue
        /// </summary>
        /// <returns></returns>
        private bool CheckVersionValue()
        {
            bool ret = false;
            try
            {
                Version pcVal = GetRegistryKeyVersion(_keyPath);
                // If the catalog value is not a valid version, the constructor throws and the
                // check returns false.
                Version xmlVal = new Version(_keyValue);
                switch (_keyOp)
                {
                    case "LE":
                        if (pcVal <= xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "LT":
                        if (pcVal < xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "GT":
                        if (pcVal > xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "GE":
                        if (pcVal >= xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    case "EQ":
                        if (pcVal == xmlVal)
                        {
                            ret = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // Do nothing
            }
            return ret;
        }             

        /// <summary>
        /// Background worker's work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; sender is the worker that started the run, so _bw now
            // refers to the one running.
            _bw = sender as BackgroundWorker;

            Patch[] patches = (Patch[])e.Argument;

            foreach (Patch pt in patches)
            {
                // Cancellation is checked between patches, while a download in progress is stopped
                // through ftp_OnAbortCheck; the loop keeps going and sets e.Cancel for each
                // remaining patch.
                if (!_bw.CancellationPending)
                {
                    // Judge if it is already updated in Registry
                    if (!IsPELVOVANRegKeyExisting(pt.FileName))
                    {
                        // Update current running patch
                        _patch = pt;

                        // A patch already marked in the registry is skipped without counting as a
                        // success or a failure, but it still counts toward progress below.
                        if (UpdatePatch(pt))
                        {
                            _successInstallNum++;
                            _installedPatchesList.Add(pt);
                        }
                        else
                        {
                            _failInstallNum++;
                        }
                    }
                    
                    // Counts every patch handled, installed or not, and both progress calculations
                    // use this count as the number of patches done.
                    _installedUpdatesNumber++;      
                }
                else
                {
                    e.Cancel = true;
                }
            }

            // Free backup id dictionary
            if (_bucketIdDict != null)
            {
                // Setting the dictionary to null makes the next OCA check reload the event log.
                _bucketIdDict.Clear();
                _bucketIdDict = null;
            }
        }

        /// <summary>
        /// Background worker run complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A Timeout status that is already set survives an error, and any other status on
                // error becomes Error.
                if (e.Cancelled)
                {
                    _status = StatusTag.Canceled;
                }
                else if (e.Error != null)
                {
                    if (StatusTag.Timeout != _status)
                    {
                        _status = StatusTag.Error;
                    }
                }
                else
                {
                    _status = StatusTag.Completed;
                }

                // The array is copied from the shared list, which is only emptied by the next
                // catalog scan.
                Patch[] patches = _installedPatchesList.ToArray();
                AsyncUpdatedEventArgs args = 
                    new AsyncUpdatedEventArgs(_successInstallNum, _failInstallNum, _status, patches);
                // Raised before the local catalog file is removed.
                UpdatePatchesCompleted(sender, args);

                if (File.Exists(VCPathManager.SelfHealFolderPath + _xmlFileName))
                {
                    File.Delete(VCPathManager.SelfHealFolderPath + _xmlFileName);
                }
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Update only one patch
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private bool UpdatePatch(Patch pt)
        {
            bool retVal = false;
            
            if (null != pt)
            {
                // Install dir
                string fileName = pt.FileName;
                // The name is checked again because the array may not come from
                // GetPatchesByPriority.
                if (!IsPlainFileName(fileName))
                {
                    return retVal;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append(VCPathManager.SelfHealFolderPath);
                int sIndex = fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                // The working folder is the self-heal folder plus the name without its last
                // ".exe", matched in any case, so "Fix.EXE" uses folder "Fix" and file
                // "Fix\Fix.EXE", the same layout DownloadPatch builds.
                sb.Append((-1 != sIndex) ? (fileName.Substring(0, sIndex)) : fileName);

                // Download first
                if (DownloadPatch(pt))
                {
                    // Only a file with a valid signature is run, silently with "/s", using its own
                    // folder as the working directory; an unsigned file counts as a failure.
                    if (_commFunc.VerifyDigitalSignature(sb.ToString() + "\\" + fileName))
                    {
                        // Launch process to install
                        _commFunc.LaunchProgram(sb.ToString() + "\\" + fileName, "/s", sb.ToString(), true);
                        
                        retVal = true;

                        // Judge if it is already updated in Registry
                        if (!IsPELVOVANRegKeyExisting(pt.FileName))
                        {
                            // The marker key written here is what later scans and runs check, so
                            // the patch is not offered again.
                            CreatePELVOVANRegKey(pt.FileName);
                        }    
                    }

                    // Set installed updates number and set this number into registry
                    int percent = (int)((_installedUpdatesNumber + 1) / (float)(_patchInforList.Count) * 100);
                    // Written after each download even if the signature check fails, so with 1
                    // patch already handled out of 4 it stores (1+1)/4*100 = 50.
                    VCCommonFunc.SetRegistryValue("PBPercent", percent.ToString());
                }

                // Delete patch file
                if (Directory.Exists(sb.ToString()))
                {
                    // The patch folder is deleted recursively after each attempt, whether it
                    // worked or not, so only the file's own run keeps anything.
                    Directory.Delete(sb.ToString(), true);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Download patch
        /// </summary>
        /// <returns></returns>
        private bool DownloadPatch(Patch pt)
        {
            bool isOK = false;
            
            if (null != pt)
            {
                string fileName = pt.FileName;
                string fileCRC = pt.FileCrc;
                StringBuilder sb = new StringBuilder();
                // The folder path and the patch name are joined without adding a separator.
                string patchFileDir = VCPathManager.SelfHealFolderPath;

                // Create Install folder
                if (!Directory.Exists(patchFileDir))
                {
                    Directory.CreateDirectory(patchFileDir);
                }

                sb.Append(patchFileDir);

                // Create patch folder
                int sIndex = fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                string strTmp = (-1 != sIndex) ? fileName.Substring(0, sIndex) : fileName;

                sb.Append(strTmp);

                string appDir = sb.ToString();
                if (!Directory.Exists(appDir))
                {
                    Directory.CreateDirectory(appDir);
                }
                
                sb.Append('\\');
                sb.Append(fileName);
                
                string path = sb.ToString();
                // A file already on disk is reused only if its CRC matches; with no CRC in the
                // catalog, IsCRCSame returns false and the file is downloaded again.
                if (File.Exists(path))
                {
                    if (IsCRCSame(path, fileCRC))
                    {
                        return true; // May have benn downloaded by web already
                    }
                }

                // Download
                AsyncWeb aw = new AsyncWeb();
                int ret = (int)AsyncWeb.ErrorCode.RET_ERR;
                // These handlers let a worker cancel stop the transfer and turn the transfer
                // percentage into batch progress.
                aw.OnAbortCheck += new AsyncWeb.AbortCheckEventHandler(ftp_OnAbortCheck);
                aw.OnPercentDone += new AsyncWeb.PercentDoneEventHandler(ftp_OnPercentDone);

                try
                {
                    aw.SetCredential(_userName, _userPassword);
                    string url = pt.UrlPath;
                    ret = aw.Download(url, path);
                    isOK = (ret == (int)AsyncWeb.ErrorCode.RET_OK) ? true : false;
                    // After a failed download the partial file is removed, and the patch folder
                    // too if nothing else is left in it.
                    if (!isOK)
                    {
                        //Remove the file downloaded unsuccessfully.
                        if (File.Exists(path))
                        {
                            try
                            {
                                File.Delete(path);
                                string[] files = Directory.GetFiles(appDir);
                                if (null == files || files.Length == 0)
                                {
                                    Directory.Delete(appDir);
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }
                        }
                    }
                    else
                    {
                        // Verify the patch
                        if (!String.IsNullOrEmpty(fileCRC))
                        {
                            // The CRC is checked only when the catalog gives one; without it, a
                            // successful download is accepted as it is.
                            if (!IsCRCSame(path, fileCRC))
                            {
                                isOK = false;
                            }
                        }
                    }
                }
                catch
                {
                    // Do nothing
                }
            }

            return isOK;
        }

        /// <summary>
        /// Judge if the downloaded file is the correct patch
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileCRC"></param>
        /// <returns></returns>
        private bool IsCRCSame(string fileName, string fileCRC)
        {
            bool retVal = false;

            try
            {
                // The catalog CRC is read as hexadecimal, so "1A2B3C4D" must equal 0x1A2B3C4D;
                // text that is not valid hex makes the check false.
                uint uVal = FileCrc.FileCRC(fileName);
                if (Convert.ToUInt32(fileCRC, 16) == uVal)
                {
                    retVal = true;
                }
            }
            catch
            {
                // Do nothing
            }

            return retVal;
        }

        /// <summary>
        /// Judge if the name can be found under PELVOVAN Update key in registry
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsPELVOVANRegKeyExisting(string fileName)
        {
            bool retVal = false;

            // ".exe" is removed first and then any path, so "dir/Fix.exe" looks up the subkey
            // "Fix".
            int sIndex = fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (-1 != sIndex)
            {
                fileName = fileName.Substring(0, sIndex);
            }

            int nNameIndex = -1;
            nNameIndex = fileName.LastIndexOf(@"/");
            if (-1 != nNameIndex)
            {
                fileName = fileName.Remove(0, nNameIndex + 1);
            }

            // On a 64-bit OS the marker key is looked up under the Wow6432Node branch, so the
            // lookup here and CreatePELVOVANRegKey must keep choosing the same branch or installed
            // patches will not be found.
            string key = (Environment.Is64BitOperatingSystem ? REGISTRY_64_PELVOVAN_UPDATE
                          : REGISTRY_PELVOVAN_UPDATE) + fileName;

            try
            {
                // Opened read-only under HKLM; only the subkey's existence counts, and any
                // exception counts as not installed.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);

                if (null != rk)
                {
                    retVal = true;
                }
            }
            catch
            {
                // Do nothing
            }

            return retVal;
        }

        /// <summary>
        /// Judge if the patch file name and its folder name are single plain names
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsPlainFileName(string name)
        {
            // Invalid file-name characters include both slash characters, so "a/b.exe" is
            // rejected.
            if (String.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                return false;
            }
            int sIndex = name.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            string dirName = (-1 != sIndex) ? name.Substring(0, sIndex) : name;
            // Both the name and its folder part must keep at least one character after trimming
            // dots and spaces, so ".exe" and "..exe" are rejected and "Fix.exe" passes.
            return name.Trim('.', ' ').Length > 0 && dirName.Trim('.', ' ').Length > 0;
        }

        /// <summary>
        /// Judge if this machine is also 64-bit operation system
        /// </summary>
        /// <returns></returns>
        private bool IsOS64()
        {
            // Same test that IsOSSame and the marker-key code make inline.
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Create PELVOVAN Update Key
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool CreatePELVOVANRegKey(string fileName)
        {
            bool isSucceed = false;

            try
            {
                int sIndex = fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (-1 != sIndex)
                {
                    fileName = fileName.Substring(0, sIndex);
                }

                int nNameIndex = -1;
                nNameIndex = fileName.LastIndexOf(@"/");
                if (-1 != nNameIndex)
                {
                    fileName = fileName.Remove(0, nNameIndex + 1);
                }

                // Must build the same key name as IsPELVOVANRegKeyExisting, or a patch installed here
                // would be fetched and run again next time.
                string key = (Environment.Is64BitOperatingSystem ? REGISTRY_64_PELVOVAN_UPDATE
                              : REGISTRY_PELVOVAN_UPDATE) + fileName;
                // CreateSubKey opens the key if it exists or creates it otherwise; it needs write
                // access to HKLM, and a failure returns false.
                RegistryKey rk = Registry.LocalMachine.CreateSubKey(key);
                if (rk != null)
                {
                    isSucceed = true;
                }
            }
            catch
            {
                // Do nothing
            }

            return isSucceed;
        }

        /// <summary>
        /// Create backgoundworker object and initialize it.
        /// </summary>
        private void CreateBackgroundworker()
        {
            // Each call makes a new worker with cancellation turned on; progress is sent through
            // UpdateProgressChanged, not the worker's own progress event.
            _bw = new BackgroundWorker();
            _bw.WorkerReportsProgress = true;
            _bw.WorkerSupportsCancellation = true;            
            _bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);            
        }
        #endregion Private Methods

        #region AsyncWeb Events Process
        /// <summary>
        /// Called by AsyncWeb during a transfer; _bw is the worker that is running, so a cancel
        /// request stops the current download.
        /// </summary>
        private void ftp_OnAbortCheck(object sender, AbortCheckEventArgs args)
        {
            // When we cancel the *self update* process.
            if (_bw.CancellationPending)
            {
                args.Abort = true;
            }
        }

        private void ftp_OnPercentDone(object sender, PercentDoneEventArgs args)
        {
            int percent = args.PercentDone;
            int totalProgressPercentage = 
                (int)((_installedUpdatesNumber + percent / 200.0) / (float)(_patchInforList.Count) * 100);
            // _patch is the patch that bw_DoWork set just before UpdatePatch, so listeners see
            // which file the progress is for.
            UpdatedProgressChangedEventArgs e = new UpdatedProgressChangedEventArgs(_patch, totalProgressPercentage);
            if (UpdateProgressChanged != null)
            {
                UpdateProgressChanged(sender, e);
            }
        }
        #endregion
    }
}

/*
 * Decides which self-heal patches listed in a downloaded XML file still apply to this PC, and
 * keeps a report file of installed updates. GetPatchListFromXml walks the Patch nodes that pass a
 * priority filter. Each one must pass IsUpdateMatching: no marker key in the registry, and a
 * matching OS version and architecture. It then needs a type-specific check to pass: a recent
 * crash bucket in the Application event log, registry values, or file versions.
 * AddPatchInstallerToList then turns it into a SelfHealPatch with a download URL and a local path.
 * The patch list, the id counter and the bucket dictionary are static and shared by all instances,
 * while the registry fields are per-instance scratch state filled for each Reg item.
 * CreatePELVOVANRegKey writes the marker key that IsPELVOVANRegKeyExisting tests, and
 * AddUpdateHistory appends records to the report XML, creating it when absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

using Microsoft.Win32;

using ManageMyUpdateAPI;

using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;

using MiteVelToolkit.APIs;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using ManageMyUpdateBL.UpdateMechanism;

namespace ManageMyUpdateBL.UpdateMechanism
{
    public class SelfHealCommon
    {
        /**********const pamrameters********/
        #region const
        private const string FILE_TYPE = "FILE";
        /// <summary>
        /// Accepted values of a Patch node's Type attribute; GetTypeOfNode upper-cases the
        /// attribute before comparing it with these.
        /// </summary>
        private const string OCA_TYPE = "OCA";
        private const string REG_TYPE = "REG";

        /// <summary>
        /// A subkey under either path, named after a patch file with its .exe suffix and any '/'
        /// prefix removed, marks that patch as applied; the Wow6432Node form is used whenever
        /// IsOS64 returns true.
        /// </summary>
        private const string REGISTRY_PELVOVAN_UPDATE = @"SOFTWARE\Sony Corporation\PELVOVAN Updates\";
        private const string REGISTRY_64_PELVOVAN_UPDATE = @"SOFTWARE\Wow6432Node\Sony Corporation\PELVOVAN Updates\";
        private const string MODEL_NAME = "Model";
        private const string WIN32_COMPUTER_SYSTEM = "Win32_ComputerSystem";
        /// <summary>
        /// Base addresses prefixed to a FileName attribute that is not an absolute http or https
        /// URI; the VOAP region gets the second one, every other region gets the first.
        /// </summary>
        private const string PATCH_PATH_US = @"https://download.vendor.example/US/pc/";
        private const string PATCH_PATH_VOAP = @"https://download-asia.vendor.example/downloads/";
        #endregion

        #region private member
        /// <summary>
        /// Static and handed back to callers by reference, so a later GetPatchListFromXml call
        /// clears and refills the same list object that an earlier caller holds.
        /// </summary>
        private static List<SelfHealPatch> _patchInforList = null; //patch list
        /// <summary>
        /// Reset to 1000 and incremented before each priority-matched node is checked, so ids start
        /// at "1001"; a patch from the third matched node gets "1003" even when the first two were
        /// not added.
        /// </summary>
        private static uint _patchID = 1000; //patch id
        /// <summary>
        /// Maps crash bucket text to its count in the event log; built once on the first OCA check
        /// and kept, with its time window, until CleanBucketIdDict sets it back to null.
        /// </summary>
        private static Dictionary<string, int> _bucketIdDict = null;

        /// <summary>
        /// Scratch state for one Reg item: VerifyUpdate fills name, value, operator and type from
        /// its attributes, ParseRegistryPath fills the path and root key, and the Check methods
        /// read them.
        /// </summary>
        private string _keyPath = string.Empty;
        private string _keyName = string.Empty;
        private string _keyValue = string.Empty;
        private string _keyOp = string.Empty;
        private string _keyType = string.Empty;
        private string _userName = string.Empty;
        private string _userPassword = string.Empty;
        private string _xmlFilePath = string.Empty;
        private string _xmlFileName = string.Empty;

        /// <summary>
        /// Root hive chosen by ParseRegistryPath; null when the root text is not recognised.
        /// </summary>
        private RegistryKey _regKey; // regkey == "HKLM" etc

        /// <summary>
        /// Position of a dot-separated part in a version string; IsOSSame casts its loop index to
        /// this, so a fifth or later part matches no case and is ignored.
        /// </summary>
        private enum VersionPart { MAJOR, MINOR, BUILD, REVISION };

        /// <summary>
        /// When this is null, GetModelName reports success without a value, CreatePELVOVANRegKey
        /// returns false and IsOS64 returns true without asking the OS.
        /// </summary>
        private IHighPrivilegeCommonFunc _commonFuncAgent; //point to a common function agent

        #endregion


        #region Property
        /// <summary>
        /// Region-specific source chosen by GetUpdateFilePath; it stays empty when the region
        /// matches none of the five handled.
        /// </summary>
        public string XmlFilePath
        {
            get
            {
                return _xmlFilePath;
            }
        }


        /// <summary>
        /// Local path of the downloaded patch list that GetPatchListFromXml reads and then deletes.
        /// </summary>
        public string XmlFileName
        {
            get
            {
                return _xmlFileName;
            }
        }


        /// <summary>
        /// Set to the fixed anonymous login by GetUpdateFilePath.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
        }


        /// <summary>
        /// Always empty, as set by GetUpdateFilePath.
        /// </summary>
        public string UserPassword
        {
            get
            {
                return _userPassword;
            }
        }

        #endregion

        //common function agent
        public SelfHealCommon(IHighPrivilegeCommonFunc commonFunc)
        {
            GetUpdateFilePath();
            _commonFuncAgent = commonFunc;
        }

        /// <summary>
        /// Compares the region value as an int against each known region in turn; only the XML path
        /// depends on the region, the file name and credentials are set for every region.
        /// </summary>
        private void GetUpdateFilePath()
        {
            if ((int)Region.VOU == (int)VCCommonFunc.Instance.GetRegionEnumValue())
            {//vou
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOU;
            }
            else if ((int)Region.VOAP == (int)VCCommonFunc.Instance.GetRegionEnumValue())
            {//voap
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOAP;
            }
            else if ((int)Region.VOJ == (int)VCCommonFunc.Instance.GetRegionEnumValue())
            {//voj
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOJ;
            }
            else if ((int)Region.VOE == (int)VCCommonFunc.Instance.GetRegionEnumValue())
            {//voe
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOE;
            }
            else if ((int)Region.VOC == (int)VCCommonFunc.Instance.GetRegionEnumValue())
            {//voc
                _xmlFilePath = VCPathManager.urlOfSelfHealInVOC;
            }

            _xmlFileName = VCPathManager.VUUpdateFilePath;
            _userName = "anonymous";
            _userPassword = string.Empty;
        }

        #region public Method

        /// <summary>
        /// Delegates to the agent; with no agent it returns true and leaves strModelName unchanged.
        /// </summary>
        public bool GetModelName(ref string strModelName)
        {
            bool bRet = true;

            if (null != _commonFuncAgent)
            {
                bRet = _commonFuncAgent.GetModelName(ref strModelName);
            }

            return bRet;
        }


        //return all patch list accordint to AllowedPriority
        public bool GetPatchListFromXml(ref List<SelfHealPatch> listPatches, Priority p)
        {
            // Returns false when the XML file is missing, when reading it throws, or when deleting
            // it fails; the list is returned in every case, possibly partial or empty.
            bool bRet = true;

            // Clears the shared list and restarts ids before parsing, so results from an earlier
            // call never mix with this one.
            InitializeAvailability();

            try
            {
                if (File.Exists(_xmlFileName))
                {
                    XMLWrapper xmlWrapper = new XMLWrapper();
                    xmlWrapper.LoadXmlFile(_xmlFileName);

                    // Starts at the first Patch child and then follows NextSibling, so every later
                    // sibling of that node is examined too.
                    XMLWrapper itemNode = xmlWrapper.FindChild("Patch");

                    string type = string.Empty;
                    string choicedPriority = string.Empty;
                    bool bAllSoftWare = false;

                    // Critical and Normal keep only nodes whose Priority attribute has exactly
                    // that text; any other Priority value passed in turns the filter off and every
                    // node is examined.
                    if (Priority.Critical == p)
                    {
                        choicedPriority = Priority.Critical.ToString();
                    }
                    else if (Priority.Normal == p)
                    {
                        choicedPriority = Priority.Normal.ToString();
                    }
                    else
                    {
                        bAllSoftWare = true;
                    }

                    while (null != itemNode)
                    {
                        if (itemNode.GetAttrValue("Priority").Equals(choicedPriority) || bAllSoftWare)
                        {
                            // Counted before the type and applicability checks, so ids can skip
                            // numbers for nodes that end up not added.
                            _patchID++;

                            type = GetTypeOfNode(itemNode);
                            // Nodes with a missing or unrecognised Type are skipped; only OCA, REG
                            // and FILE reach VerifyUpdate.
                            if (!string.IsNullOrEmpty(type))
                            {
                                VerifyUpdate(type, itemNode);
                            }
                        }


                        itemNode = itemNode.NextSibling();               
                    }
                }
                else
                {
                    bRet = false;
                }
            }
            catch
            {
                bRet = false;
            }


            // The file is deleted whether or not parsing succeeded, so every call needs a freshly
            // downloaded copy; a second call without one returns false and an empty list.
            try
            {//delete the xml file at latest in any case
                if (File.Exists(_xmlFileName))
                {
                    File.Delete(_xmlFileName);
                }
            }
            catch
            {
                bRet = false;
            }

            listPatches = _patchInforList;
            return bRet;
        }


        //Initialize the avaliability.
        private void InitializeAvailability()
        {
            if (null == _patchInforList)
            {
                _patchInforList = new List<SelfHealPatch>();
            }
            else
            {
                _patchInforList.Clear();
            }
            _patchID = 1000;
        }
        //GetPatchList
        private string GetTypeOfNode(XMLWrapper patchNode)
        {
            // Normalises the Type attribute case-insensitively, e.g. "reg" becomes "REG"; unknown
            // text becomes null and an empty value is returned as it came.
            string type = patchNode.GetAttrValue("Type");
            if (!string.IsNullOrEmpty(type))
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
                        type = null;
                        break;
                }
            }

            return type;
        }


        //Verify if the update provided by url was applied, add them to the patch list if not installed yet.
        private bool VerifyUpdate(string type, XMLWrapper patchNode)
        {
            // Applies the type-specific check only to patches that pass IsUpdateMatching, and adds
            // the patch when that check passes; the return value only signals that some step
            // threw, not whether the patch was added.
            bool bRet = true;
            if (IsUpdateMatching(patchNode))
            {
                bool bVerified = false;

                switch (type)
                {
                    case OCA_TYPE:
                        // An OCA patch applies when any of its Bucket IDs appears among crash
                        // buckets found in the event log; the 30-day window only takes effect when
                        // the dictionary is first built.
                        int days = 30;
                        InitializeBucketDictionary(DateTime.Now.Subtract(new TimeSpan(days, 0, 0, 0)), DateTime.Now);
                        try
                        {
                            XMLWrapper bucketID = patchNode.FindChild("Bucket");
                            // Stops at the first Bucket whose ID is in the dictionary; a Bucket
                            // whose read throws is skipped and the search goes on.
                            while (null != bucketID && !bVerified)
                            {
                                try
                                {
                                    string val = bucketID.GetAttrValue("ID");
                                    if (_bucketIdDict.ContainsKey(val))
                                    {
                                        bVerified = true;
                                    }
                                }
                                catch
                                {
                                    bRet = false;
                                }

                                // Advancing only while unmatched keeps the loop ending on the
                                // matching Bucket through the loop condition.
                                if (!bVerified)
                                {
                                    bucketID = bucketID.NextSibling();
                                }
                            }
                        }
                        catch
                        {
                            bRet = false;
                        }
                        break;

                    case REG_TYPE:
                        try
                        {
                            // Every Reg child must pass, so the check starts true and the first
                            // failing item ends the loop; a patch with no Reg children therefore
                            // passes.
                            bVerified = true;
                            XMLWrapper regItem = patchNode.FindChild("Reg");
                            while (null != regItem && bVerified != false)
                            {
                                try
                                {
                                    string path = regItem.GetAttrValue("Path");
                                    _keyType = regItem.GetAttrValue("Type");
                                    _keyOp = regItem.GetAttrValue("Operator");
                                    _keyName = regItem.GetAttrValue("Key");
                                    _keyValue = regItem.GetAttrValue("Value");
                                    // When the path does not parse, or reading an attribute
                                    // throws, bVerified keeps its previous value, so that item
                                    // counts neither for nor against the patch.
                                    if (ParseRegistryPath(path))
                                    {
                                        // Version compares parsed versions, REG_SZ compares
                                        // strings ordinally and REG_DWORD compares unsigned
                                        // numbers; any other type fails the item and so the patch.
                                        switch (_keyType)
                                        {
                                            case "Version":
                                                bVerified = CheckVersionValue();
                                                break;
                                            case "REG_SZ":
                                                bVerified = CheckStringValue();
                                                break;
                                            case "REG_DWORD":
                                                bVerified = CheckDwordValue();
                                                break;
                                            default:
                                                bVerified = false;
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                    bRet = false;
                                }

                                // Moves on only while every item so far has passed; a failure
                                // leaves regItem in place and the loop condition ends the walk.
                                if (bVerified)
                                {
                                    regItem = regItem.NextSibling();
                                }
                            }
                        }
                        catch
                        {
                            bRet = false;
                        }
                        break;

                    case FILE_TYPE:
                        string strOp = string.Empty;
                        try
                        {
                            // Any one File child passes the patch when the file exists on disk and
                            // its version satisfies the operator; a missing file just moves to the
                            // next child.
                            XMLWrapper fileItem = patchNode.FindChild("File");
                            while (null != fileItem && !bVerified)
                            {
                                try
                                {
                                    string path = fileItem.GetAttrValue("Path");
                                    if (File.Exists(path))
                                    {
                                        strOp = fileItem.GetAttrValue("Operator");
                                        string version = fileItem.GetAttrValue("Version");
                                        // Reads the file version from the file's version resource,
                                        // which is then compared with the Version attribute.
                                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(path);
                                        Version xmlVersion = new Version();
                                        Version pcVersion = new Version();
                                        // TryParse sets its out value to null when the text does
                                        // not parse, so the new Version() defaults above are
                                        // replaced rather than kept.
                                        Version.TryParse(version, out xmlVersion);
                                        Version.TryParse(versionInfo.FileVersion, out pcVersion);
                                        if (CheckVersionValue(strOp, pcVersion, xmlVersion))
                                        {
                                            bVerified = true;
                                        }
                                    }
                                }
                                catch
                                {
                                    bRet = false;
                                }

                                if (!bVerified)
                                {
                                    fileItem = fileItem.NextSibling();
                                }
                            }
                        }
                        catch
                        {
                            bRet = false;
                        }
                        break;

                }

                // Reached with bVerified true only when the chosen type's check passed; exceptions
                // in a check leave it false unless already set.
                if (bVerified)
                {
                    AddPatchInstallerToList(patchNode);

                }
            }

            return bRet;

        }


        //add Patch Installer To List
        private void AddPatchInstallerToList(XMLWrapper patchNode)
        {
            // Any exception while building the entry is swallowed, so a malformed patch is simply
            // not added.
            try
            {
                string exeFileName = patchNode.GetAttrValue("FileName");
                string crc = patchNode.GetAttrValue("CRC");
                string priority = patchNode.GetAttrValue("Priority"); //Critical or normal
                bool bNeedRedownload = false;

                Uri httpAddr;
                try
                {
                    // A bare file name is not an absolute URI and throws here, so it lands in the
                    // catch and later gets a region prefix; FTP addresses drop the patch, and
                    // other absolute schemes are prefixed as well.
                    httpAddr = new Uri(exeFileName);
                    if (httpAddr.Scheme == Uri.UriSchemeFtp)
                    {
                        //using ftp is not supported any more
                        return;
                    }
                    else if (httpAddr.Scheme == Uri.UriSchemeHttp || httpAddr.Scheme == Uri.UriSchemeHttps)
                    {
                        bNeedRedownload = true;
                    }
                }
                catch
                {
                    bNeedRedownload = false;
                }

                // When no full http or https address was given, a region base is prefixed, e.g.
                // "H123.exe" in VOAP becomes PATCH_PATH_VOAP followed by "H123.exe".
                if (!bNeedRedownload)
                {
                    if ((int)MiteVel.Utilities.VCUtilities.Region.VOAP == (int)VCCommonFunc.Instance.GetRegionEnumValue())
                    {
                        exeFileName = PATCH_PATH_VOAP + exeFileName;
                    }
                    else
                    {
                        exeFileName = PATCH_PATH_US + exeFileName;
                    }
                }

                string urlPath = exeFileName;
                int i = 0;
                // Keeps the text after the last '/', e.g. "a/b/H123.exe" gives "H123.exe"; with no
                // '/' the index is -1 and the whole string is kept.
                i = exeFileName.LastIndexOf('/');
                string fileName = exeFileName.Substring(i + 1, exeFileName.Length - i - 1);
                exeFileName = fileName;

                // A patch whose file name (compared case-sensitively) is already listed is
                // dropped, so the first node naming a file wins.
                foreach (SelfHealPatch item in _patchInforList)
                {
                    if (fileName == item.FileName)
                    {
                        return;
                    }
                }

                SoftwareUpdateGroup UpdateSWGroup = new SoftwareUpdateGroup();
                SoftwarePriorityType SWPriorityType = new SoftwarePriorityType();
                // Only the exact text "Critical" gives Critical priority; every other value,
                // including empty, becomes Optional, while the group is SelfHeal in both cases.
                if (priority.Equals("Critical"))
                {
                    UpdateSWGroup = SoftwareUpdateGroup.SelfHeal;
                    SWPriorityType = SoftwarePriorityType.Critical;
                }
                else
                {
                    UpdateSWGroup = SoftwareUpdateGroup.SelfHeal;
                    SWPriorityType = SoftwarePriorityType.Optional;
                }

                string title = string.Empty;
                XMLWrapper titleNode = patchNode.FindChild("Title");
                if (null != titleNode)
                {
                    // The title comes from the child named after the UI culture folder, then from
                    // en-US, and finally, below, from the file name.
                    string culture = VCCommonFunc.Instance.CultureFolder;
                    title = titleNode.GetChildContent(culture);
                    if (string.IsNullOrEmpty(title))
                    {
                        title = titleNode.GetChildContent("en-US");//Get the default language 'en-US' 
                    }
                }

                if (!string.IsNullOrEmpty(exeFileName))
                {
                    StringBuilder downloadFilePath = new StringBuilder();
                    downloadFilePath.Append(VCPathManager.SelfHealFolderPath); //../PELVOVAN/Self-Healing
                    // Builds SelfHealFolderPath + name without .exe + '\' + name, e.g. "H123.exe"
                    // gives the folder followed by H123\H123.exe; no separator is inserted after
                    // the folder path.
                    int index = exeFileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                    string file = index != -1 ? exeFileName.Substring(0, index) : exeFileName;
                    downloadFilePath.Append(file);//../PELVOVAN/Self-Healing/Hxxx.exe
                    downloadFilePath.Append('\\');
                    downloadFilePath.Append(exeFileName);//../PELVOVAN/Self-Healing/Hxxx.exe/Hxxx.exe
                    string fullFilePath = downloadFilePath.ToString();
                    // A copy already downloaded whose CRC matches the CRC attribute means the
                    // patch is not listed again.
                    if (File.Exists(fullFilePath))
                    {
                        if (IsCRCSame(fullFilePath, crc))
                        {
                            return;
                        }
                    }

                    if (string.IsNullOrEmpty(title))
                    {
                        title = exeFileName;
                    }
                    // The entry takes the current counter value as its id and keeps the full
                    // download URL as well as the local target path.
                    _patchInforList.Add(new SelfHealPatch()
                    {
                        Id = _patchID.ToString(),
                        Title = title,
                        FileName = exeFileName,
                        UrlPath = urlPath,
                        FileCrc = crc,
                        PatchPriority = priority,
                        DownLoadPath = fullFilePath,
                        UpdatePatchGroup = UpdateSWGroup,
                        SoftwarePriorityType = SWPriorityType
                    });
                }
            }
            catch
            {            
            }

        }

        //check if the update os is matching the model of this pc.
        private bool IsUpdateMatching(XMLWrapper patchNode)
        {
            // Strips any address prefix from FileName, skips patches whose marker key already
            // exists, then checks OS version and architecture; any exception, such as a malformed
            // OS version, counts as no match.
            bool bRet = false;
            try
            {
                string exeFileName = patchNode.GetAttrValue("FileName");
                int index = -1;
                index = exeFileName.LastIndexOf('/');
                if (-1 != index)
                {
                    exeFileName = exeFileName.Remove(0, index + 1);
                }
                if (!IsPELVOVANRegKeyExisting(exeFileName))
                {
                    string osFromXml = patchNode.GetAttrValue("OS");
                    string archFromXml = patchNode.GetAttrValue("Arch");
                    if (IsOSSame(osFromXml, archFromXml))
                    {
                        bRet = true;
                    }
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        //check if os is the match with xml
        private bool IsOSSame(string version, string platform)
        {
            bool bRet = false;
            // Arch must equal 64 or 32 as reported by IsOS64; a non-numeric Arch parses to -1 and
            // never matches.
            int osArch = IsOS64() ? 64 : 32;
            int xmlPlatform;
            try
            {
                xmlPlatform = Int32.Parse(platform, CultureInfo.InvariantCulture);
            }
            catch
            {
                xmlPlatform = -1;
            }
            if (xmlPlatform == osArch)
            {
                bRet = true;
                // Without '*', the full version must equal the OS version exactly, e.g. "6.1" does
                // not equal 6.1.7601 because the missing build and revision compare as lower.
                if (version.IndexOf('*') == -1)
                {//not exist *
                    // A malformed version string throws here; the exception reaches
                    // IsUpdateMatching, which treats the patch as not matching.
                    Version xmlVersion = new Version(version);
                    Version osVersion = System.Environment.OSVersion.Version;
                    if (xmlVersion.CompareTo(osVersion) != 0)
                    {
                        bRet = false;
                    }
                }
                else
                {//exist *
                    // With '*', each non-star part is compared with the OS version component at
                    // the same position, e.g. "10.0.*" matches any build and revision of 10.0.
                    char[] seperator = { '.' };
                    string[] versionArray = version.Split(seperator);
                    Version osVersion = System.Environment.OSVersion.Version;
                    for (int i = 0; i < versionArray.Length; i++)
                    {
                        if (versionArray[i] != "*")
                        {
                            switch ((VersionPart)i)
                            {
                                case VersionPart.MAJOR:
                                    if (!IsStringEqualNumber(versionArray[i], osVersion.Major))
                                    {
                                        bRet = false;
                                    }
                                    break;
                                case VersionPart.MINOR:
                                    if (!IsStringEqualNumber(versionArray[i], osVersion.Minor))
                                    {
                                        bRet = false;
                                    }
                                    break;
                                case VersionPart.BUILD:
                                    if (!IsStringEqualNumber(versionArray[i], osVersion.Build))
                                    {
                                        bRet = false;
                                    }
                                    break;
                                case VersionPart.REVISION:
                                    if (!IsStringEqualNumber(versionArray[i], osVersion.Revision))
                                    {
                                        bRet = false;
                                    }
                                    break;
                            }

                            // Stops at the first differing part; star parts are skipped without
                            // comparing.
                            if (!bRet)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return bRet;
        }

        //check if string part of version is equal to unint part of os version
        private bool IsStringEqualNumber(string strNum, int number)
        {
            // Text that does not parse as an int gives false, so a non-numeric version part never
            // matches.
            bool bRet = false;
            try
            {
                int num = int.Parse(strNum, CultureInfo.InvariantCulture);
                if (num == number)
                {
                    bRet = true;
                }
            }
            catch
            {
            }

            return bRet;
        }

        //version check
        private bool CheckVersionValue(string keyOpt, Version pcVersion, Version xmlVersion)
        {
            // Compares the PC value with the XML value using the operator code; an empty or
            // unknown code falls back to LE, e.g. PC 1.2 against XML 1.3 with no code gives true.
            bool bRet = false;

            try
            {
                switch (keyOpt)
                {
                    case "LE":
                        if (pcVersion <= xmlVersion)
                        {
                            bRet = true;
                        }
                        break;
                    case "LT":
                        if (pcVersion < xmlVersion)
                        {
                            bRet = true;
                        }
                        break;
                    case "GT":
                        if (pcVersion > xmlVersion)
                        {
                            bRet = true;
                        }
                        break;
                    case "GE":
                        if (pcVersion >= xmlVersion)
                        {
                            bRet = true;
                        }
                        break;
                    case "EQ":
                        if (pcVersion == xmlVersion)
                        {
                            bRet = true;
                        }
                        break;
                    default:
                        if (pcVersion <= xmlVersion)
                        {
                            bRet = true;
                        }
                        break;
                }
            }
            catch
            {
            }

            return bRet;
        }

        //initialize bucket dictionary
        private void InitializeBucketDictionary(DateTime start, DateTime end)
        {
            // Runs only while the dictionary is null, so later calls ignore their start and end
            // until CleanBucketIdDict resets it.
            if (null == _bucketIdDict)
            {
                _bucketIdDict = new Dictionary<string, int>();
                try //get bucket list from Application eventlog
                {
                    // Queries Application events with ID 1001, newest first, as XML; the output is
                    // a run of Event elements with no single root, so it is wrapped to parse as
                    // one document.
                    string node = VCCommonFunc.Instance.LaunchProgramForBackup("wevtutil", "qe Application /rd:true /f:xml /q:*[System[EventID=1001]]", "", true);
                    node = "<rootNode>" + node + "</rootNode>"; //make the xml to be correct format

                    XMLWrapper rootData = new XMLWrapper();
                    if (rootData.LoadXml(node))
                    {
                        for (XMLWrapper data = rootData.FirstChild(); null != data; data = data.NextSibling())
                        {
                            try
                            {
                                XMLWrapper systemNode = data.FindChild("System");
                                XMLWrapper providerNode = systemNode.FindChild("Provider");
                                string name = providerNode.GetAttrValue("Name");
                                // Only events from this provider add buckets; events missing any
                                // node throw and are skipped by the inner catch.
                                if (name == "Windows Error Reporting")
                                {
                                    XMLWrapper timeCreateNode = systemNode.FindChild("TimeCreated");
                                    string dateOfEvent = timeCreateNode.GetAttrValue("SystemTime");
                                    // Keeps the date part of SystemTime, e.g. the first 10
                                    // characters in yyyy-MM-dd form, so the event counts as
                                    // midnight of its day.
                                    if (dateOfEvent.Length > 10)
                                    {
                                        dateOfEvent = dateOfEvent.Remove(10);
                                    }
                                    DateTime dt = DateTime.ParseExact(dateOfEvent, "yyyy-MM-dd", new CultureInfo("en-US"));

                                    // Because start carries the current time of day, events on the
                                    // first day of the window parse to midnight, fall before start
                                    // and are left out.
                                    if (start <= dt && dt <= end)
                                    {
                                        XMLWrapper eventNode = data.FindChild("EventData");
                                        // The first EventData child's content is the bucket key;
                                        // repeated buckets increase the count, though only
                                        // presence is used by VerifyUpdate.
                                        string bucket = eventNode.GetChildContentByIndex(0);
                                        if (_bucketIdDict.ContainsKey(bucket))
                                        {
                                            _bucketIdDict[bucket] = _bucketIdDict[bucket] + 1;
                                        }
                                        else
                                        {
                                            _bucketIdDict.Add(bucket, 1);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }

                        }
                    }
                }
                catch
                { }
                
            }
        }

        //parse path to get path and root key.(path="HKEY_LOCAL_MACHINE\\SOFTWARE\\Vendor\\Product\\Version")
        private bool ParseRegistryPath(string path)
        {
            // Strips leading backslashes, maps the text before the next backslash to a hive and
            // keeps the rest as _keyPath, e.g. "\HKLM\SOFTWARE\X" gives LocalMachine and
            // "SOFTWARE\X".
            bool bRet = true;
            int index = path.IndexOf('\\');

            while (index == 0)
            {
                path = path.Substring(1);
                index = path.IndexOf('\\');
            }

            // An empty path, including one made only of backslashes, reaches the else branch and
            // clears the root and path.
            if (index != 0 && path.Length > 0)
            {
                string root = path.Substring(0, index).ToUpper(CultureInfo.InvariantCulture);

                switch (root)
                {
                    case "HKEY_CLASSES_ROOT":
                    case "HKCR":
                        _regKey = Registry.ClassesRoot;
                        break;

                    case "HKEY_CURRENT_CONFIG":
                    case "HKCC":
                        _regKey = Registry.CurrentConfig;
                        break;

                    case "HKEY_CURRENT_USER":
                    case "HKCU":
                        _regKey = Registry.CurrentUser;
                        break;

                    case "HKEY_LOCAL_MACHINE":
                    case "HKLM":
                        _regKey = Registry.LocalMachine;
                        break;

                    case "HKEY_USERS":
                    case "HKU":
                        _regKey = Registry.Users;
                        break;

                    // An unknown root still sets _keyPath below but returns false, so VerifyUpdate
                    // skips the item.
                    default:
                        _regKey = null;
                        bRet = false;
                        break;
                }
                _keyPath = path.Substring(index + 1);
            }
            else
            {
                _regKey = null;
                _keyPath = string.Empty;
                bRet = false;
            }

            return bRet;
        }

        //get registry key string related method
        private string GetRegistryKeyString(string path)
        {
            // Opens the subkey read-only under _regKey and reads _keyName; a missing subkey leaves
            // the empty string, and a value that is not a string becomes null through the as cast.
            string result = string.Empty;

            try
            {
                RegistryKey regkey = _regKey.OpenSubKey(path);
                if (null != regkey)
                {
                    result = regkey.GetValue(_keyName) as string;
                    regkey.Close();
                }
            }
            catch
            {
            }

            return result;
        }

        private Version GetRegistryKeyVersion(string path)
        {
            // Returns null when the value is missing, empty or not a valid version, since the
            // Version constructor throws on such text.
            string strVersion = GetRegistryKeyString(path);
            Version result = null;
            try
            {
                result = new Version(strVersion);
            }
            catch
            { }

            return result;
        }

        private uint GetRegistryKeyDword(string path)
        {
            // Reads the value's text and parses it as an unsigned decimal; a missing subkey, a
            // missing value or text that does not parse all give 0.
            uint result = 0;

            try
            {
                RegistryKey regkey = _regKey.OpenSubKey(path);
                if (null != regkey)
                {
                    string sR = regkey.GetValue(_keyName).ToString();
                    result = uint.Parse(sR, CultureInfo.InvariantCulture);

                    regkey.Close();
                }
            }
            catch
            {
            }

            return result;
        }

        private bool CheckStringValue()
        {
            // Compares the registry string ordinally with the expected value, where a null value
            // sorts before any string; an unknown operator gives false, unlike the file check,
            // which defaults to LE.
            bool bRet = false;

            try
            {
                string str1 = GetRegistryKeyString(_keyPath);
                int compareValue = string.Compare(str1, _keyValue, System.StringComparison.Ordinal);
                switch (_keyOp)
                {
                    case "LE":
                        if (compareValue <= 0)
                        {
                            bRet = true;
                        }
                        break;
                    case "LT":
                        if (compareValue < 0)
                        {
                            bRet = true;
                        }
                        break;
                    case "GT":
                        if (compareValue > 0)
                        {
                            bRet = true;
                        }
                        break;
                    case "GE":
                        if (compareValue >= 0)
                        {
                            bRet = true;
                        }
                        break;
                    case "EQ":
                        if (compareValue == 0)
                        {
                            bRet = true;
                        }
                        break;
                }
            }
            catch
            {
            }

            return bRet;
        }

        private bool CheckDwordValue()
        {
            // The expected value is parsed as a decimal uint; if it does not parse, the exception
            // is caught and the result is false.
            bool bRet = false;

            try
            {
                uint n1 = GetRegistryKeyDword(_keyPath);
                uint n2 = uint.Parse(_keyValue, CultureInfo.InvariantCulture);
                switch (_keyOp)
                {
                    case "LE":
                        if (n1 <= n2)
                        {
                            bRet = true;
                        }
                        break;
                    case "LT":
                        if (n1 < n2)
                        {
                            bRet = true;
                        }
                        break;
                    case "GT":
                        if (n1 > n2)
                        {
                            bRet = true;
                        }
                        break;
                    case "GE":
                        if (n1 >= n2)
                        {
                            bRet = true;
                        }
                        break;
                    case "EQ":
                        if (n1 == n2)
                        {
                            bRet = true;
                        }
                        break;
                }
            }
            catch
            {
            }

            return bRet;
        }

        private bool CheckVersionValue()
        {
            // The registry side is null when missing or unparsable; an invalid expected version
            // throws and gives false, and an unknown operator gives false.
            bool bRet = false;

            try
            {
                Version v1 = GetRegistryKeyVersion(_keyPath);
                Version v2 = new Version(_keyValue);
                switch (_keyOp)
                {
                    case "LE":
                        if (v1 <= v2)
                        {
                            bRet = true;
                        }
                        break;
                    case "LT":
                        if (v1 < v2)
                        {
                            bRet = true;
                        }
                        break;
                    case "GT":
                        if (v1 > v2)
                        {
                            bRet = true;
                        }
                        break;
                    case "GE":
                        if (v1 >= v2)
                        {
                            bRet = true;
                        }
                        break;
                    case "EQ":
                        if (v1 == v2)
                        {
                            bRet = true;
                        }
                        break;
                }
            }
            catch
            {
            }

            return bRet;
        }

        //two files if are same
        public bool IsCRCSame(string fileName, string fileCRC)
        {
            // The CRC text is read as hexadecimal and compared with FileCrc.FileCRC of the file;
            // an empty argument, a parse failure or a read error gives false, so the patch is
            // listed for download.
            bool bRet = false;

            if (!(string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(fileCRC)))
            {
                try
                {
                    uint hashValue = FileCrc.FileCRC(fileName);
                    if (Convert.ToUInt32(fileCRC, 16) == hashValue)
                    {
                        bRet = true;
                    }
                }
                catch
                {
                }
            }

            return bRet;
        }

        //check if the filename is exsiting in registry
        public bool IsPELVOVANRegKeyExisting(string fileName)
        {
            // Removes everything from the last ".exe" (any case) and any prefix up to the last
            // '/', e.g. "dir/H123.EXE" gives "H123", then tests for that subkey under HKLM.
            bool bRet = false;
            int index = fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (-1 != index)
            {
                fileName = fileName.Substring(0, index);
            }

            int i = -1;
            i = fileName.LastIndexOf('/');
            if (-1 != i)
            {
                fileName = fileName.Remove(0, i + 1);
            }

            string regKeyPath = (IsOS64() ? REGISTRY_64_PELVOVAN_UPDATE : REGISTRY_PELVOVAN_UPDATE) + fileName;

            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyPath);
                if (null != regKey)
                {
                    bRet = true;
                    regKey.Close();
                }
            }
            catch
            {
            }

            return bRet;
        }

        //Wow6432Node when OS is 64
        public bool CreatePELVOVANRegKey(string fileName)
        {
            // Derives the key name the same way as IsPELVOVANRegKeyExisting, so the key written
            // here is the one that lookup finds; the write itself goes through the agent.
            bool bRet = false;

            try
            {
                int index = fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (-1 != index)
                {
                    fileName = fileName.Substring(0, index);
                }

                int i = -1;
                i = fileName.LastIndexOf('/');
                if (-1 != i)
                {
                    fileName = fileName.Remove(0, i + 1);
                }

                string regPath = (IsOS64() ? REGISTRY_64_PELVOVAN_UPDATE : REGISTRY_PELVOVAN_UPDATE) + fileName;

                if (null != _commonFuncAgent)
                {
                    bRet = _commonFuncAgent.SelfhealSetRegistry(regPath);
                }

            }
            catch
            {
            }

            return bRet;
        }

        public void CleanBucketIdDict()
        {
            // Dropping the dictionary makes the next OCA check rebuild it from the event log with
            // a fresh 30-day window.
            if (null != _bucketIdDict)
            {
                _bucketIdDict.Clear();
                _bucketIdDict = null;
            }
        }



        //check the os type is 64 or not
        private bool IsOS64()
        {
            // The OS is queried only when an agent is present; otherwise 64-bit is assumed.
            bool bRet = true;
            if (null != _commonFuncAgent)
            {
                bRet = Environment.Is64BitOperatingSystem;
            }

            return bRet;
        }
   
        ////called while check for new updates to selfheal and selfhealhistory data collection getting updated 
        public void AddUpdateHistory(List<SoftwareData> dataCollection)
        {
            // Records the given entries in the shared self-heal report file.
            SaveUpdateDataToFile(dataCollection);
        }

        private bool SaveUpdateDataToFile(List<SoftwareData> dataCollection)
        {
            // The report lives in the self-heal folder, so the folder is created first; an
            // existing report is appended to, otherwise a new one is written.
            if (!Directory.Exists(VCPathManager.SelfHealFolderPath))
            {
                Directory.CreateDirectory(VCPathManager.SelfHealFolderPath);
            }
            bool bRet = false;
            if (File.Exists(VCPathManager.AllSelfhealReportFilePath))
            {
                bRet = AppendResultToXml(dataCollection, VCPathManager.AllSelfhealReportFilePath);
            }
            else
            {
                bRet = CreateXMLToSaveResult(dataCollection, VCPathManager.AllSelfhealReportFilePath);
            }

            return bRet;
        }

        private bool AppendResultToXml(List<SoftwareData> dataCollection, string path)
        {
            bool bRet = false;
            // A null or empty collection or an empty path returns false and leaves the file
            // untouched.
            if (null != dataCollection && dataCollection.Count > 0 && !string.IsNullOrEmpty(path))
            {
                try
                {
                    XmlDocument xd = new XmlDocument();
                    // With no resolver, loading does not fetch external resources such as a DTD.
                    xd.XmlResolver = null;
                    xd.Load(path);

                    foreach (SoftwareData data in dataCollection)
                    {
                        XmlElement item = xd.CreateElement("Patch");
                        XmlAttribute attri_category = xd.CreateAttribute("Category");
                        XmlAttribute attri_group = xd.CreateAttribute("Group");
                        XmlAttribute attri_name = xd.CreateAttribute("Name");
                        XmlAttribute attri_installMethed = xd.CreateAttribute("InstalledMethod");
                        XmlAttribute attri_size = xd.CreateAttribute("Size");
                        XmlAttribute attri_status = xd.CreateAttribute("Status");
                        XmlAttribute attri_errorCode = xd.CreateAttribute("ErrorCode");
                        XmlAttribute attri_description = xd.CreateAttribute("Description");
                        XmlAttribute attri_linkText = xd.CreateAttribute("LinkText");
                        XmlAttribute attri_linkUrl = xd.CreateAttribute("LinkUrl");
                        XmlAttribute attri_installed = xd.CreateAttribute("Installed");

                        attri_category.Value = data.Category.ToString();
                        attri_group.Value = data.Group.ToString();
                        attri_name.Value = data.Name;
                        attri_installMethed.Value = data.InstalledMethod.ToString();
                        attri_size.Value = data.Size;
                        attri_status.Value = data.Status;
                        attri_errorCode.Value = data.ErrorCode;
                        attri_description.Value = data.Description;
                        attri_linkText.Value = data.LinkText;
                        // A null link is stored as an empty attribute rather than being left out.
                        if (data.LinkUrl != null)
                        {
                            attri_linkUrl.Value = data.LinkUrl.AbsoluteUri;
                        }
                        else
                        {
                            attri_linkUrl.Value = String.Empty;
                        }
                        // Writes the install time as year/month/day hour:minute with the month,
                        // day, hour and minute padded to two digits, e.g. hour 9 and minute 5 give
                        // "09:05".
                        string installedDateTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}", data.Installed.Year, data.Installed.Month, data.Installed.Day, data.Installed.Hour, data.Installed.Minute);
                        attri_installed.Value = installedDateTime;

                        item.Attributes.Append(attri_category);
                        item.Attributes.Append(attri_group);
                        item.Attributes.Append(attri_name);
                        item.Attributes.Append(attri_installMethed);
                        item.Attributes.Append(attri_size);
                        item.Attributes.Append(attri_status);
                        item.Attributes.Append(attri_errorCode);
                        item.Attributes.Append(attri_description);
                        item.Attributes.Append(attri_linkText);
                        item.Attributes.Append(attri_linkUrl);
                        item.Attributes.Append(attri_installed);

                        // Appends under the first child of the first child, which in a file
                        // written by CreateXMLToSaveResult is SelfHealReport inside the MiteVel
                        // root, as no declaration precedes the root there.
                        xd.ChildNodes[0].ChildNodes[0].AppendChild(item);                       
                    }

                    // The file is saved only after every entry is added; any exception leaves the
                    // file as it was loaded and returns false.
                    xd.Save(path);
                    bRet = true;
                }
                catch
                {
                }

            }

            return bRet;
        }

        private bool CreateXMLToSaveResult(List<SoftwareData> dataCollection, string path)
        {
            bool bRet = false;
            // Uses the same guard as AppendResultToXml, so no file is created for an empty
            // collection and the next call will try to create it again.
            if (null != dataCollection && dataCollection.Count > 0 && !string.IsNullOrEmpty(path))
            {
                try
                {
                    //创建xmldocment对象
                    XmlDataDocument xdd = new XmlDataDocument();
                    // Builds the layout AppendResultToXml relies on: a MiteVel root holding a
                    // SelfHealReport element with a fixed title and description.
                    XmlElement xroot = xdd.CreateElement("MiteVel");
                    XmlElement selfHealReport = xdd.CreateElement("SelfHealReport");
                    XmlAttribute attri_title = xdd.CreateAttribute("title");
                    XmlAttribute attri_reportDescription = xdd.CreateAttribute("description");
                    attri_title.Value = @"Installed updates";
                    attri_reportDescription.Value = @"These updates have been installed in your computer:";

                    selfHealReport.Attributes.Append(attri_title);
                    selfHealReport.Attributes.Append(attri_reportDescription);

                    
                    xdd.AppendChild(xroot);
                    xroot.AppendChild(selfHealReport);

                    foreach (SoftwareData data in dataCollection)
                    {
                        XmlElement item = xdd.CreateElement("Patch");
                        XmlAttribute attri_category = xdd.CreateAttribute("Category");
                        XmlAttribute attri_group = xdd.CreateAttribute("Group");
                        XmlAttribute attri_name = xdd.CreateAttribute("Name");
                        XmlAttribute attri_installMethed = xdd.CreateAttribute("InstalledMethod");
                        XmlAttribute attri_size = xdd.CreateAttribute("Size");
                        XmlAttribute attri_status = xdd.CreateAttribute("Status");
                        XmlAttribute attri_errorCode = xdd.CreateAttribute("ErrorCode");
                        XmlAttribute attri_description = xdd.CreateAttribute("Description");
                        XmlAttribute attri_linkText = xdd.CreateAttribute("LinkText");
                        XmlAttribute attri_linkUrl = xdd.CreateAttribute("LinkUrl");
                        XmlAttribute attri_installed = xdd.CreateAttribute("Installed");

                        attri_category.Value = data.Category.ToString();
                        attri_group.Value = data.Group.ToString();
                        attri_name.Value = data.Name;
                        attri_installMethed.Value = data.InstalledMethod.ToString();
                        attri_size.Value = data.Size;
                        attri_status.Value = data.Status;
                        attri_errorCode.Value = data.ErrorCode;
                        attri_description.Value = data.Description;
                        attri_linkText.Value = data.LinkText;
                        if (data.LinkUrl != null)
                        {
                            attri_linkUrl.Value = data.LinkUrl.AbsoluteUri;
                        }
                        else
                        {
                            attri_linkUrl.Value = String.Empty;
                        }
                        
                        string installedDateTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}", data.Installed.Year, data.Installed.Month, data.Installed.Day, data.Installed.Hour, data.Installed.Minute);
                        attri_installed.Value = installedDateTime;

                        item.Attributes.Append(attri_category);
                        item.Attributes.Append(attri_group);
                        item.Attributes.Append(attri_name);
                        item.Attributes.Append(attri_installMethed);
                        item.Attributes.Append(attri_size);
                        item.Attributes.Append(attri_status);
                        item.Attributes.Append(attri_errorCode);
                        item.Attributes.Append(attri_description);
                        item.Attributes.Append(attri_linkText);
                        item.Attributes.Append(attri_linkUrl);
                        item.Attributes.Append(attri_installed);

                        // Entries carry the same attributes in the same order as those appended
                        // later by AppendResultToXml.
                        selfHealReport.AppendChild(item); 
                    }

                    xdd.Save(path);
                    bRet = true;
                }
                catch
                {
                }

            }

            return bRet;
        }
        #endregion
    }
}

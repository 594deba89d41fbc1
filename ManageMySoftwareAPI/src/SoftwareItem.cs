/*
 * Classifies software with a set of enums and defines SoftwareItem, the bindable record for one
 * program that the software manager lists, installs, restores and uninstalls. SoftwareItem extends
 * BaseViewModel but calls OnPropertyChanged only from the setters a view reacts to, such as group,
 * selection, hover, installed and update state, and the Show button flags. The rest are plain
 * backing fields, so changing them after binding does not refresh the view. The constructor gives
 * most strings an empty value and most flags false, leaving a few members at their type defaults.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using MiteVelToolkit.BaseClasses;
using Utility = MiteVel.Utilities.VCUtilities;

namespace ManageMySoftwareAPI
{
    /// <summary>
    /// Unknown is 0, the default of any unassigned SoftwareType, and the constructor also sets it
    /// explicitly; Updates is 1 and AtoNose follows as 2.
    /// </summary>
    public enum SoftwareType { Updates = 1, AtoNose, Unknown = 0 };
    /// <summary>
    /// Has no unknown member, so its default 0 is Updates; a new SoftwareItem reports Updates from
    /// its SoftwareUpdateType property because the constructor never assigns it.
    /// </summary>
    public enum SoftwareUpdateType { Updates, AtoNose, AnyVersionUpdate };

    /// <summary>
    /// Values count from 0 in declaration order: NewSoftware is 0, AvailableSoftware 3,
    /// NotInstalled 4 and SoftwareUpdate 8, so inserting a member shifts every later number.
    /// </summary>
    public enum SoftwareGroup : int
    {
        NewSoftware,
        PELVOVANSoftware,
        OtherPELVOVANSoftware,
        AvailableSoftware,

        // The sections of the software page, after the four above.
        NotInstalled,
        NotApproved,
        NeedUpdate,
        CanBeUpdated,
        SoftwareUpdate,
    }

    /// <summary>
    /// A new SoftwareItem is Available (0), since the constructor never assigns State; the State
    /// setter raises no change notification, so a bound view will not see a later move such as
    /// Downloading to Installing.
    /// </summary>
    public enum SoftwareUpdateState
    {
        Available,
        Queued,
        Downloading,
        Pending,
        Installing,
        Installed,
        Failed,
    }

    /// <summary>
    /// This class defines the properties which are requested to be displayed in the Managemysoftware.    
    /// </summary>
    public class SoftwareItem : BaseViewModel
    {
        private string _name;
        private string _icon;
        private string _id, _releaseId;
        private string _companyName;
        private string _category;
        private SoftwareType _type;
        private string _supportUrl;
        private string _subCategory;
        private bool _isInstalled;
        private bool _uninstallable;
        private string _updateVersion;
        private string _originalVersion;
        private string _version;
        private string _description;
        private string _installedOn;
        /// <summary>
        /// Starts empty at field initialisation, before the constructor assigns PathApp the same
        /// value.
        /// </summary>
        private string _strPathApp = string.Empty;
        private string _versionCheckAfterInstall;
        private string _versionCheckPath;
        private string _originalReleaseId;
        private string _moduleType;
        private bool _hasUpdate;
        private double _installedSize;
        private SoftwareUpdateType _softwareUpdateType;
        private Utility.LearnCategory _mainCategory;
        private Utility.LearnCategory[] _subCategoryArray;
        private bool _uninstallRestart, _installRestart, _uninstallShutdown, _installShudown;
        private string _newVersion;
        private SoftwareUpdateState _state;
        private string _pathToRelease;
        private string _commandLineArguments;
        private string _learnMore;
        private string _learnCategory;
        private string _uninstallAppCommamd;
        private string _customerlabel;
        private string _partType;

        private bool _showUpdate;
        private bool _showInstall;
        private bool _showRestore;
        private bool _showUninstall;
        private bool _showLearnMore;

        /// <summary>
        /// The only flag that starts true; the constructor leaves it alone, so every new item is
        /// enabled until EnableSoftwareItemControl is set to false.
        /// </summary>
        private bool _enableSoftwareItemControl = true;

        private bool _isSelected;
        private bool _isHovered;
        private SoftwareGroup _group;

        /// <summary>
        /// The collection the item is listed in; nothing here assigns it or adds the item to it, so
        /// it stays null until a caller does, and setting it raises no notification.
        /// </summary>
        public ObservableCollection<SoftwareItem> Parent { get; set; }        

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged; the other notifying
        /// setters in this class behave the same way.
        /// </summary>
        public SoftwareGroup Group
        {
            get { return _group; }
            set
            {
                _group = value;
                this.OnPropertyChanged("Group");
            }
        }

        /// <summary>
        /// Id, ReleaseId, OriginalReleaseId and ModuleType store their value without notifying, so
        /// a bound view only sees the value present when it first read the property.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }

        public string ReleaseId
        {
            get { return _releaseId; }
            set
            {
                _releaseId = value;
            }
        }

        public string OriginalReleaseId
        {
            get { return _originalReleaseId; }
            set
            {
                _originalReleaseId = value;
            }
        }

        public string ModuleType
        {
            get { return _moduleType; }
            set
            {
                _moduleType = value;
            }
        }

        public string VersionCheckAfterInstall
        {
            get { return _versionCheckAfterInstall; }
            set { _versionCheckAfterInstall = value; }
        }

        public string VersionCheckPath
        {
            get { return _versionCheckPath; }
            set { _versionCheckPath = value; }
        }

        public string PathApp
        {
            get { return _strPathApp; }
            set { _strPathApp = value; }
        }

        public SoftwareType Type
        {
            get { return _type; }
            set { _type = value; }
        }


        /// <summary>
        /// Neither category member is set by the constructor: MainCategory keeps the default of
        /// Utility.LearnCategory, and SubCategoryArray stays null until assigned.
        /// </summary>
        public Utility.LearnCategory MainCategory
        {
            get { return _mainCategory; }
            set { _mainCategory = value; }
        }


        public Utility.LearnCategory[] SubCategoryArray
        {
            get { return _subCategoryArray; }
            set { _subCategoryArray = value; }
        }

        public string PartType
        {
            get { return _partType; }
            set { _partType = value; }
        }

        public string CustmerLabel
        {
            get { return _customerlabel; }
            set { _customerlabel = value; }
        }

        public string SupportUrl
        {
            get { return _supportUrl; }
            set { _supportUrl = value; }
        }

        public string SubCategory
        {
            get { return _subCategory; }
            set { _subCategory = value; }
        }

        public SoftwareUpdateState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Raises a notification under its own name, so a view bound to this flag updates whenever
        /// it is toggled.
        /// </summary>
        public bool EnableSoftwareItemControl
        {
            get
            {
                return _enableSoftwareItemControl;
            }
            set
            {
                _enableSoftwareItemControl = value;
                this.OnPropertyChanged("EnableSoftwareItemControl");
            }
        }

        /// <summary>
        /// IsSelected and IsHovered both notify on each set, including repeated assignments of the
        /// same value.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public bool IsHovered
        {
            get
            {
                return _isHovered;
            }
            set
            {
                _isHovered = value;
                this.OnPropertyChanged("IsHovered");
            }
        }
        /// <summary>
        /// NewVersion notifies, while Version, UpdateVersion and OriginalVersion do not, so only
        /// changes to NewVersion reach a bound view after display.
        /// </summary>
        public string NewVersion
        {
            get { return _newVersion; }
            set
            {
                _newVersion = value;
                this.OnPropertyChanged("NewVersion");
            }
        }
        /// <summary>
        /// The four restart and shutdown flags are plain values; the constructor clears three
        /// explicitly, and InstallRestart is false by default.
        /// </summary>
        public bool InstallRestart
        {
            get { return _installRestart; }
            set { _installRestart = value; }
        }
        public bool InstallShutDown
        {
            get { return _installShudown; }
            set { _installShudown = value; }
        }
        public bool UninstallRestart
        {
            get { return _uninstallRestart; }
            set { _uninstallRestart = value; }
        }
        public bool UninstallShutdown
        {
            get { return _uninstallShutdown; }
            set { _uninstallShutdown = value; }
        }

        /// <summary>
        /// A double that the constructor sets to 0; nothing here states its unit.
        /// </summary>
        public double InstalledSize
        {
            get { return _installedSize; }
            set { _installedSize = value; }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        /// <summary>
        /// HasUpdate notifies, unlike most data properties, so views bound to it refresh when it
        /// changes.
        /// </summary>
        public bool HasUpdate
        {
            get
            {
                return _hasUpdate;
            }
            set
            {
                _hasUpdate = value;
                this.OnPropertyChanged("HasUpdate");
            }
        }

        public string InstalledOn
        {
            get { return _installedOn; }
            set { _installedOn = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// The name of the software application.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// The icon of the software application.
        /// </summary>
        public string Icon
        {
            get;
            set;
        }

        public bool IsInstalled
        {
            get
            {
                return _isInstalled;
            }
            set
            {
                _isInstalled = value;
                this.OnPropertyChanged("IsInstalled");
            }
        }

        /// <summary>
        /// An auto-property the constructor does not touch, so a new item reports false.
        /// </summary>
        public bool Recoverable
        {
            get;
            set;
        }

        public bool Uninstallable
        {
            get { return _uninstallable; }
            set
            {
                _uninstallable = value;
            }
        }

        public SoftwareUpdateType SoftwareUpdateType
        {
            get;
            set;
        }
        public string UpdateVersion
        {
            get { return _updateVersion; }
            set { _updateVersion = value; }
        }

        public string OriginalVersion
        {
            get { return _originalVersion; }
            set { _originalVersion = value; }
        }

        /// <summary>
        /// PathToRelease, CommandLineArguments and LearnCategory are never set by the constructor,
        /// so unlike most strings here they start as null rather than empty.
        /// </summary>
        public string PathToRelease
        {
            get { return _pathToRelease; }
            set { _pathToRelease = value; }
        }

        public string CommandLineArguments
        {
            get { return _commandLineArguments; }
            set { _commandLineArguments = value; }
        }

        public string LearnMore
        {
            get { return _learnMore; }
            set { _learnMore = value; }
        }

        public string LearnCategory
        {
            get { return _learnCategory; }
            set { _learnCategory = value; }
        }

        /// <summary>
        /// The five Show flags each notify under their own name; the constructor sets all of them
        /// to false, which already runs OnPropertyChanged for each one during construction.
        /// </summary>
        public bool ShowUpdate
        {
            get
            {
                return _showUpdate;
            }
            set
            {
                _showUpdate = value;
                this.OnPropertyChanged("ShowUpdate");
            }
        }
        public bool ShowInstall
        {
            get
            {
                return _showInstall;
            }
            set
            {
                _showInstall = value;
                this.OnPropertyChanged("ShowInstall");
            }
        }

        public bool ShowRestore
        {
            get
            {
                return _showRestore;
            }
            set
            {
                _showRestore = value;
                this.OnPropertyChanged("ShowRestore");
            }
        }

        public bool ShowUninstall
        {
            get
            {
                return _showUninstall;
            }
            set
            {
                _showUninstall = value;
                this.OnPropertyChanged("ShowUninstall");
            }
        }

        public bool ShowLearnMore
        {
            get
            {
                return _showLearnMore;
            }
            set
            {
                _showLearnMore = value;
                this.OnPropertyChanged("ShowLearnMore");
            }
        }

        public string UninstallAppCommand
        {
            get { return _uninstallAppCommamd; }
            set { _uninstallAppCommamd = value; }
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so the notifying setters among
        /// them fire once while the object is being built.
        /// </summary>
        public SoftwareItem()
        {
            Id = "";
            ReleaseId = "";
            Type = SoftwareType.Unknown;
            Name = "";
            Icon = "";
            Version = "";
            CompanyName = "";
            SupportUrl = "";
            Description = "";
            Category = "";
            SubCategory = "";
            PartType = "";
            // IsInstalled false with InstalledSize 0 makes a new item read as not installed until
            // a caller fills it in.
            IsInstalled = false;
            InstalledSize = 0;
            InstalledOn = "";
            Uninstallable = false;
            HasUpdate = false;
            UpdateVersion = "";
            OriginalVersion = "";
            NewVersion = "";
            UninstallRestart = false;
            UninstallShutdown = false;
            InstallShutDown = false;
            VersionCheckAfterInstall = "";
            VersionCheckPath = "";
            CustmerLabel = "";
			ModuleType = "";
            Id = "";
            LearnMore = "";
            ModuleType = "";
            UninstallAppCommand = string.Empty;
            PathApp = "";
            ShowUpdate = false;
            ShowInstall = false;
            ShowRestore = false;
            ShowUninstall = false;
            ShowLearnMore = false;
            OriginalReleaseId = string.Empty;
        }
    }
}

/*
 * Represents one updatable software item for data binding: descriptive metadata, selection and
 * install flags, and an UpdateStatus object that holds download progress and state. Size is pushed
 * into the status object, and CheckedUpdate raises both a property change and
 * OnCheckedUpdateChange. UpdateRunning is derived from the status state on each read. The
 * constructor fills the text fields with empty strings and the rest with neutral defaults.
 */
using System;
using System.Linq;
using System.Windows;
using MiteVelToolkit.BaseClasses;

namespace ManageMyUpdateAPI
{
    public class UpdateSoftwareItem : BaseViewModel
    {
        /// <summary>
        /// Created by the field initializer, which runs before the constructor body, so the Size
        /// setter called there already has a status to write to.
        /// </summary>
        private UpdateStatus _status = new UpdateStatus();

        public event CheckedUpdateChangeEventHandler OnCheckedUpdateChange;
        
        #region Properties

        public string Name { get; set; }
        public string Id { get; set; }
        public SoftwareUpdateGroup Group { get; set; }
        public uint Type { get; set; }
        public string Version { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public string ReleaseDate { get; set; }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set
            {
                // Any value that is not an existing file is ignored and the previous icon kept.
                // The constructor's empty string fails this test, so Icon starts as null.
                if (System.IO.File.Exists(value)) _icon = value;
            }
        }

        private double _size;
        public double Size
        {
            get { return _size; }
            set
            {
                _size = value;
                // UpdateStatus ignores sizes of zero or less, so Size = 0 leaves
                // Status.DownloadSize unchanged. A Status object assigned later gets the size only
                // when Size is set again.
                this.Status.DownloadSize = this._size;
            }
        }
        public string SupportPage { get; set; }
        public double InstallSize { get; set; }
        public string InstallParameter { get; set; }
        public RestartShutDown InstallRestartOrShutdown { get; set; }
        public string CategoryKey { get; set; }
        public string SubCategory { get; set; }
        public RestartShutDown UinstallRestartOrShutdown { get; set; }
        public SoftwareUpdateType SoftwareUpdateType { get; set; }
        public SoftwareUpdateGroup SoftwareUpdateGroup { get; set; }
        public SoftwarePriorityType SoftwarePriorityType { get; set; }

        public bool UpdateRunning
        {
            get
            {
                // True for Downloading, Installing, Queued and Validating. It is computed on each
                // read with no change notification of its own, so bindings see a new value only
                // when they re-read it.
                return this._RunningStates.Contains(this.Status.State);
            }
        }

        public UpdateStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        private string _commandLineArguments;
        public string CommandLineArguments
        {
            get { return _commandLineArguments; }
            set { _commandLineArguments = value; }
        }

        private bool _checkedUpdate;
        public bool CheckedUpdate
        {
            get { return _checkedUpdate; }
            set
            {
                // Notifies even when the value is unchanged, then raises OnCheckedUpdateChange
                // with this item's Id as EPID. During construction no handler is attached yet, so
                // only the property change fires.
                _checkedUpdate = value;
                OnPropertyChanged("CheckedUpdate");

                if (OnCheckedUpdateChange != null)
                {
                    var arg = new UpdateAPI.CheckedUpdateChangeEventArgs()
                    {
                        EPID = Id,
                        CheckUpdate = value
                    };
                    OnCheckedUpdateChange(this, arg);
                }
            }
        }

        private bool _enableSoftwareItemControl = true;
        public bool EnableSoftwareItemControl
        {
            get { return _enableSoftwareItemControl; }
            set
            {
                _enableSoftwareItemControl = value;
                OnPropertyChanged("EnableSoftwareItemControl");
            }
        }
        public bool SingleInstall { get; set; }

        private bool _isManualUpdate;
        public bool IsManualUpdate {
            get { return _isManualUpdate; }
            set
            {
                _isManualUpdate = value;
                OnPropertyChanged("IsManualUpdate");
            }
        }
        public string SoftwareInstallerExePath { get; set; }
        public string SoftwareInstallerExeFileName { get; set; }
        public bool Uninstallable { get; set; }
        public bool ShowLearnMore { get; set; }
        public string LearnCategory { get; set; }

        private bool _isInstalled;
        public bool IsInstalled {
            get { return _isInstalled; }
            set
            {
                _isInstalled = value;
                OnPropertyChanged("IsInstalled");
            }
        }
        public UpdateMethod UpdateMethod { get; set; }
        public string SMID { get; set; }

        #region Download Status
        public string PSMDFPath { get; set; }
        /// <summary>
        /// These are the states that make UpdateRunning true; a state added here counts as running.
        /// </summary>
        private readonly SoftwareUpdateState[] _RunningStates = new SoftwareUpdateState[] {
            SoftwareUpdateState.Downloading,
            SoftwareUpdateState.Installing,
            SoftwareUpdateState.Queued,
            SoftwareUpdateState.Validating
            };
        #endregion 

        #endregion
       
        #region Constructor

        public UpdateSoftwareItem()
        {
            this.Id = "";
            this.Type = 0;
            this.Name = "";
            this.Icon = "";
            // Version starts as 0.0 rather than as an empty string.
            this.Version = "0.0";
            this.CompanyName = "";
            this.Size = 0;
            this.SupportPage = "";
            this.Description = "";
            this.InstallSize = 0;
            this.InstallParameter = "";
            this.InstallRestartOrShutdown = RestartShutDown.None;
            this.UinstallRestartOrShutdown = RestartShutDown.None;
            this.CheckedUpdate = false;
            this.ShowLearnMore = false;
            this.CategoryKey = "";
            this.SubCategory = "";
            this.IsInstalled = false;
            this.ReleaseDate = "";
            this.SMID = "";
            this.PSMDFPath = "";
            this.SoftwarePriorityType = SoftwarePriorityType.Normal;
        }
        #endregion
    }
}

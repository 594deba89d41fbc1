/*
 * Describes one update item as a flat set of public fields for DataContractSerializer, with no
 * logic of its own. The field names match the properties of UpdateSoftwareItem. The exception is
 * the download figures and the two states: UpdateSoftwareItem keeps those in its UpdateStatus
 * object, but here they sit directly on this class.
 */
using System;

namespace ManageMyUpdateAPI.DataContract
{
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized. No Name or Order is given,
    /// so each member is written under its field name and, by the serializer's default, in
    /// alphabetical order. Renaming a field therefore changes the serialized form.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class UpdateSoftwareItemContract
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id;
        /// <summary>
        /// Group and SoftwareUpdateGroup below are separate members of the same type, and each is
        /// serialized on its own.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoftwareUpdateGroup Group;
        /// <summary>
        /// A raw unsigned number; nothing in this contract gives its values a meaning.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint Type;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CompanyName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReleaseDate;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Icon;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Size;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SupportPage;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double InstallSize;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallParameter;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RestartShutDown InstallRestartOrShutdown;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CategoryKey;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SubCategory;
        /// <summary>
        /// The spelling UinstallRestartOrShutdown is also the serialized member name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RestartShutDown UinstallRestartOrShutdown;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoftwareUpdateType SoftwareUpdateType;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoftwareUpdateGroup SoftwareUpdateGroup;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CommandLineArguments;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CheckedUpdate;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SingleInstall;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsManualUpdate;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SoftwareInstallerExePath;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SoftwareInstallerExeFileName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Uninstallable;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowLearnMore;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LearnCategory;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsInstalled;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UpdateMethod UpdateMethod;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SMID;

        //Download Status
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PSMDFPath;
        /// <summary>
        /// DownloadAmount, DownloadSize and DownloadSpeed mirror the UpdateStatus properties of the
        /// same names, which hold sizes and speed as doubles in one shared unit.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double DownloadAmount;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double DownloadSize;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double DownloadSpeed;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoftwareUpdateState State;
        /// <summary>
        /// PreviouState matches UpdateStatus.PreviouState by name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoftwareUpdateState PreviouState;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public SoftwarePriorityType SoftwarePriorityType;
    }
}

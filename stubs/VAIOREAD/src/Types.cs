// Stand-in for the recovery engine's types (namespace VAIOREAD): the results, events and errors the
// reinstall wizard reads.
using System;

namespace VAIOREAD
{
    /// <summary>What GetAppDriverList answers: the list is read, is being read (AppDriverListReadyEvent follows), or can't be.</summary>
    public enum GotAppDriverList
    {
        Pending,
        Failure,
        GotList
    }

    /// <summary>How reading the list ended, as AppDriverListReadyEvent tells it.</summary>
    public enum ListStatus
    {
        Success,
        Cancel,
        NoDrive,
        Error
    }

    /// <summary>How the recovery source differs from the running system.</summary>
    public enum MismatchType
    {
        None,
        Bitness,
        OS,
        Both
    }

    public enum InstallFilter
    {
        ALL
    }

    public enum InstallAction
    {
        COPYING_FILES,
        INSTALLING,
        COMPLETED
    }

    public enum InstallStatus
    {
        SUCCEEDED,
        FAILED,
        CANCELED
    }

    /// <summary>One application or driver on the recovery source.</summary>
    public class ModuleView
    {
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public bool IsSelected { get; set; }

        /// <summary>The installer, relative to the source folder, and its arguments.</summary>
        internal string Setup { get; set; }
        internal string Arguments { get; set; }
    }

    public class InstallStatusEventArgs : EventArgs
    {
        public InstallStatusEventArgs(InstallAction action, string moduleName)
        {
            Action = action;
            ModuleName = moduleName;
        }

        public InstallAction Action { get; private set; }
        public string ModuleName { get; private set; }
    }

    public class InstallFinishedEventArgs : EventArgs
    {
        public InstallFinishedEventArgs(InstallStatus status, VRCException error)
        {
            Status = status;
            Error = error;
        }

        public InstallStatus Status { get; private set; }
        public VRCException Error { get; private set; }
    }

    public class SetupFailedEventArgs : EventArgs
    {
        public SetupFailedEventArgs(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }

    public enum VRCErrorCodes
    {
        ACCESS_DENIED,
        BOOTPE_RECOVERY_FAILED,
        COPY_FAILED,
        FAILED_TO_CREATE_FOLDER,
        IDF_NOT_FOUND,
        INSTALLATION_FAILED,
        INVALID_ARG,
        MISSING_OR_CORRUPTED_FILES,
        NO_AC_POWER,
        NO_OPTICAL_DRIVE,
        NO_RECOVERY_PARTITION,
        OUT_OF_MEMORY,
        PROCESSING_IDF,
        SUBSYSTEM
    }

    public class VRCException : Exception
    {
        public VRCException(VRCErrorCodes errorCode, string message, Exception inner = null)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public VRCErrorCodes ErrorCode { get; private set; }
    }
}

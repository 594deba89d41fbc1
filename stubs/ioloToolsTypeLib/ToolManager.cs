// Stand-in for the COM type library ioloToolsTypeLib: its tool manager (licence, activation, the
// upsell page, the tools, restoring an undo snapshot) and the enums and callbacks the suite uses.
// Licence: the answer is "no licence" and activation is always refused, as by a licence server
// that says no; only a test's own call sets LicenseStatus. The tools are made only under a trial,
// registered or grace-period licence; otherwise CreateTool fails as the library does for an
// unlicensed user. The upsell page is the vendor's shop: nothing opens here.
using System;
using System.Runtime.InteropServices;

namespace ioloToolsTypeLib
{
    /// <summary>The tools, by the two sets of names the suite uses.</summary>
    public enum Tools
    {
        ePM,
        eNBT,
        ePA,
        ePCC,
        eReg,
        eDiskDefrag,
        eRegCompact,
        MEMCOMPACTOR = ePM,
        NETBOOSTER = eNBT,
        PROGRAMACCELERATOR = ePA,
        HDDCLEANER = ePCC,
        REGISTRYCLEANER = eReg,
        HDDDEFRAG = eDiskDefrag,
        REGISTRYDEFRAG = eRegCompact
    }

    public enum Operations
    {
        eCompatibility,
        eQuickScan,
        eScan
    }

    public enum NetConnectionType
    {
        nctEthernet,
        nctWired,
        nctWireless,
        ADSL,
        DIALUP,
        MODEM
    }

    [Flags]
    public enum PCCleanupOptions
    {
        NONE = 0,
        FILES = 0x1,
        TEMPFILES = 0x2,
        TEMPINTERNETFILES = 0x4,
        LOGFILES = 0x8,
        WINDOWSTEMPFILES = 0x10,
        WINDOWSOLDFILES = 0x20,
        CACHEMEDIA = 0x40,
        APPCRASH = 0x80,
        RECYCLEBIN = 0x100
    }

    [Flags]
    public enum RegCleanerOptions
    {
        NONE = 0
    }

    /// <summary>The caller's progress sink: the tools ask it whether to stop and tell it their steps.</summary>
    public interface IToolProgress
    {
        bool GetCancel(Tools toolId, Operations operation);
        void OnToolBegin(Tools toolId, Operations operation);
        void OnToolEnd(Tools toolId, Operations operation);
        void OnToolProgress(Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate);
    }

    /// <summary>The caller's sink for the pictures of a drive's layout, in chunks of the sizes it asks for.</summary>
    public interface IPABitmap
    {
        int GetDiskBitmapChunk();
        int GetHistogramBitmapChunk();
        void OnDiskBitmapChanged(byte volume, string data);
        void OnHistogramBitmapChanged(byte volume, string data, sbyte[] bitmap);
    }

    public interface IToolManager
    {
        /// <summary>Returns 0 when the status could be read; status and days in the library's numbering.</summary>
        int GetLicenseStatus(out int status, out int daysRemaining, bool canConnectToInternet);
        void GetRegistrationInfo(out string email, out string key);
        void ActivateLicense(string key, string email, out int result);
        /// <summary>pageType 1 no licence, 2 expired, 3 asked for; sku 1 to 4, the shop the user came from.</summary>
        void DisplayUpsell(int pageType, string locale, int sku);
    }

    public class ToolManagerClass : IToolManager
    {
        /// <summary>The licence states as the library numbers them.</summary>
        public const int NoLicense = 0, Trial = 2, Registered = 3, GracePeriod = 4;

        /// <summary>The library's "invalid licence" answer to an activation.</summary>
        public const int InvalidLicense = 2;

        private const int E_ACCESSDENIED = unchecked((int)0x80070005);

        static ToolManagerClass()
        {
            LicenseStatus = NoLicense;
        }

        /// <summary>The licence state GetLicenseStatus answers. Nothing but a test's own call changes it.</summary>
        public static int LicenseStatus { get; set; }

        /// <summary>The days the licence has left, as GetLicenseStatus answers them.</summary>
        public static int DaysRemaining { get; set; }

        public int GetLicenseStatus(out int status, out int daysRemaining, bool canConnectToInternet)
        {
            status = LicenseStatus;
            daysRemaining = DaysRemaining;
            return 0;
        }

        /// <summary>No licence was ever registered here: no e-mail and no key.</summary>
        public void GetRegistrationInfo(out string email, out string key)
        {
            email = string.Empty;
            key = string.Empty;
        }

        public void ActivateLicense(string key, string email, out int result)
        {
            result = InvalidLicense;
        }

        public void DisplayUpsell(int pageType, string locale, int sku)
        {
        }

        public object CreateTool(Tools tool, IToolProgress callback)
        {
            if (LicenseStatus != Trial && LicenseStatus != Registered && LicenseStatus != GracePeriod)
            {
                throw new COMException("The tools are not licensed.", E_ACCESSDENIED);
            }
            switch (tool)
            {
                case Tools.ePM:
                    return new MemCompact(callback);
                case Tools.eNBT:
                    return new NetBooster(callback);
                case Tools.ePA:
                    return new ProgramAccelerator(callback);
                case Tools.ePCC:
                    return new PCCleanup(callback);
                case Tools.eReg:
                    return new RegCleaner(callback);
                case Tools.eDiskDefrag:
                    return new DiskDefrag(callback);
                default:
                    return new RegCompactor(callback);
            }
        }

        /// <summary>Undoes the repairs kept in the snapshot; the snapshot is then used up and leaves the list.</summary>
        public void RestoreSnapshot(IUndoSnapshot snapshot, IToolProgress callback, bool restoreAll)
        {
            new Tool(callback).Run(Tools.eReg, Operations.eScan, () =>
            {
                ((UndoSnapshot)snapshot).Store.Remove(snapshot.ID);
                return string.Empty;
            });
        }
    }
}

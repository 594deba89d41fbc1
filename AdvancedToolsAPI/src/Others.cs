using MiteVelToolkit;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// seagate hdd diag finish status
    /// </summary>
    public enum FinishStatus
    {
        /// <summary>
        /// Only SUCCESS means a report was produced; every other value ends the Seagate run without
        /// one.
        /// </summary>
        ALREADY_RUNNING,
        UNABLE_INITIAL,
        NO_DEVICE,
        HDDSPACE_NOT_ENOUGH,
        SUCCESS,
        CANCELED,
        /// <summary>
        /// The elevated service that runs the test could not be reached.
        /// </summary>
        SERVICE_EXCEPTION,

        // The names the BL and the page use for the same statuses.
        AlreadyRunning = ALREADY_RUNNING,
        InitialFailed = UNABLE_INITIAL,
        NoDeviceToScan = NO_DEVICE,
        EnoughHDDSpaceFailed = HDDSPACE_NOT_ENOUGH,
        Success = SUCCESS,
        Successful = SUCCESS,
        Normal = SUCCESS,
        AbortedByUser = CANCELED,
    }
    /// <summary>
    /// name of hw diagnostic
    /// </summary>
    public enum HWDiagName
    {
        /// <summary>
        /// Values rely on declaration order, so inserting members shifts every later numeric value.
        /// </summary>
        CPU,
        VIDEO,
        CDROM,
        DVDROM,
        MEMORYSTICK,
        USB,
        PCMCIA,
        LAN,
        MEMORY,
        BDROM,
        BATTERY,
        CPUFD,
        HD,
        HD_ADVANCE,
        WEBRADIO,
        ODD,
        MEDIAINFO,
        SD,
        SELFHEAL,
        /// <summary>
        /// Unknown Test
        /// </summary>
        UNKNOWN,

        // The names the BL and the page use for the same tests.
        CPUTest = CPU,
        VideoTest = VIDEO,
        CDDriveTest = CDROM,
        DVDDriveTest = DVDROM,
        MemoryStickTest = MEMORYSTICK,
        USBTest = USB,
        PCCardTest = PCMCIA,
        LANTest = LAN,
        SystemMemoryTest = MEMORY,
        BluRayTest = BDROM,
        BatteryPackTest = BATTERY,
        CpuFanDiagnostic = CPUFD,
        HardDiskDriveTest = HD,
        HDAdv = HD_ADVANCE,
        OpticalDiscConvirmationTool = ODD,
        MediaCheckTool = MEDIAINFO,
        SdMmcDiagTest = SD,
    }

    /// <summary>
    /// Hardware Diagnostic Test Result
    /// </summary>
    public enum HWDiagTestResult
    {
        /// <summary>
        /// Values are implicit, so PASSED is 0; reordering would change any stored or cast numbers.
        /// </summary>
        PASSED,
        FAILED,
        ABORTED,

        // The BL raises Pass/Fail/Aborted and the page handles its own names for them. The fan
        // test reports its level: level 1 is a pass, level 2 (a failed fan test) asks for support.
        Pass = PASSED,
        Fail = FAILED,
        Aborted = ABORTED,
        HWDiagSuccess = PASSED,
        HWDiagFailed = FAILED,
        CPUFDL1Pass = PASSED,
        CPUFDL2Pass = FAILED,
        HWDiagPartSuccess,
        CPUFDFailed,
    }

    /// <summary>
    /// delegate for hardware diagnostic finish event.
    /// </summary>
    public delegate void HWDiagFinishEventHandle(HWDiagTestResult HWDiagResult);

    /// <summary>
    /// delegate for seagate finish event.
    /// </summary>
    public delegate void SeagateFinishEventHandle(FinishStatus status, string reportFileNum);

    /// <summary>
    /// delegate for progressbar changed event.
    /// </summary>
    public delegate void ProgressbarEventHandle(double precentvalue);

    /// <summary>
    /// delegate for status text event.
    /// </summary>
    public delegate void StatusTextEventHandle(string statustext);

    /// <summary>
    /// deletedate for show dlg box event.
    /// </summary>
    public delegate void ShowDlgBoxEventHandle(string message);
}

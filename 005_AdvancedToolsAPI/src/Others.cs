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
        ABORTED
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

using System.Collections.Generic;
using MiteVelToolkit;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// Interface for Hardware Diagnostic
    /// </summary>
    public interface IHardwareDiagnostic
    {
        /// <summary>
        /// Get Hardware Diagnostic list.
        /// </summary>
        List<HWDiagName> GetHardwareDiagnosticTools();

        /// <summary>
        /// Execute Hardware Diagnositc tool.
        /// </summary>
        void ExecuteHardwareDiagnosticTool( HWDiagName tool);

        /// <summary>
        /// abort current HW diag test.
        /// </summary>
        bool AbortCurrentHWTest();

        /// <summary>
        /// Event raised when Hardware Diagnositc finish,args include the test result., 
        /// test result information.
        /// </summary>
        event HWDiagFinishEventHandle HWDiagFinishEvent;

        /// <summary>
        /// Get Battery Health.
        /// </summary>
        Dictionary<HighPrivilegeCommonFunc.BatteryType, 
            HighPrivilegeCommonFunc.BatterHealthStatusEnum> GetBatteryHealth();

        /// <summary>
        /// Query whether the machine has enough space.
        /// </summary>
        bool IsEnoughSpace();

        /// <summary>
        /// start seagate hdd diagnostic
        /// </summary>
        /// <param name="isShortTest">whether it's short test or not.</param>
        void StartSeagateHDDDiag(bool isShortTest);

        /// <summary>
        /// Abort Seagate diagnostic test.
        /// </summary>
        void AbortSeagateDiagnostic();

        /// <summary>
        /// event raised when complete showing seagate hdd diagnostic dlg
        /// </summary>
        event SeagateFinishEventHandle SeagateFinishEvent;

        /// <summary>
        /// event raised when progressbar need to changed.
        /// </summary>
        event ProgressbarEventHandle SetProgressbarEvent;

        /// <summary>
        /// event raised when status text changed.
        /// </summary>
        event StatusTextEventHandle SetStatusTextEvent;

        /// <summary>
        /// event raised when show dialog box
        /// </summary>
        event ShowDlgBoxEventHandle ShowDlgBoxEvent;

        /// <summary>
        /// system user export seagate report
        /// </summary>
        bool ExportSeagateReportToHTML(int seagateReport, string fileName);
    }
}

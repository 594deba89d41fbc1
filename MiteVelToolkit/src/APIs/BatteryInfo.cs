using System.Collections.Generic;
using MiteVelToolkit.HighPrivilegeCommonFunc;

namespace MiteVelToolkit.APIs
{
    /// <summary>How the user runs on battery, from the power profile the control center keeps.</summary>
    public enum BatteryUserType
    {
        Performance,
        EnergySave
    }

    /// <summary>
    /// The battery's charge history (RSOC samples, newest first) and the figures drawn from it.
    /// </summary>
    public interface IBatteryInfo
    {
        BatteryUserType GetBatteryUserMode();

        /// <summary>One charge value per hour of the last week, -1 where no sample was taken.</summary>
        List<double> GetRSOCDataInfo(BatteryType battType);

        string GetFirstNodeDate(BatteryType battType);
        string GetLastNodeDate(BatteryType battType);

        /// <summary>The share, in percent, of the hourly values above 80.</summary>
        int GetHighRSOCRatio(BatteryType battType);

        /// <summary>Adds a sample of each battery's charge to the history.</summary>
        bool SaveRSOC();
    }
}

using System;
using System.Collections.Generic;
using System.Management;
using MiteVelToolkit.HighPrivilegeCommonFunc;

namespace CommonPluginBL
{
    /// <summary>
    /// The battery facts of the high-privilege helper. The battery program (BatteryModule.exe)
    /// answers "Check" with, one per line: battery present, BCF (battery care) supported, BCF
    /// enabled, number of battery drivers, number of health entries, then a battery and its
    /// health per pair of lines; and "Log" with the battery information to send. The charge and
    /// the batteries' names come from WMI. What can't be had is false, 0 or empty.
    /// </summary>
    public class BatteryStatusFunction
    {
        private const int CHECK_BCF_SUPPORTED = 1;
        private const int CHECK_BCF_ENABLED = 2;
        private const int CHECK_DRIVER_NUMBER = 3;
        private const int CHECK_HEALTH_COUNT = 4;

        public bool IsSupportBCF()
        {
            return CheckLine(CHECK_BCF_SUPPORTED) == bool.TrueString;
        }

        public bool IsEnableBCF()
        {
            return CheckLine(CHECK_BCF_ENABLED) == bool.TrueString;
        }

        public bool GetBatteryDriverNum(ref int batteryDriverNum)
        {
            int number;
            if (int.TryParse(CheckLine(CHECK_DRIVER_NUMBER), out number))
            {
                batteryDriverNum = number;
                return true;
            }
            return false;
        }

        /// <summary>A health the toolkit doesn't name counts as BATTERYSTATUSUNKNOWN.</summary>
        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            var health = new Dictionary<BatteryType, BatterHealthStatusEnum>();
            List<string> check = RunBatteryModule("Check");
            int count;
            if (check.Count > CHECK_HEALTH_COUNT && int.TryParse(check[CHECK_HEALTH_COUNT], out count))
            {
                for (int i = 0; i < count && CHECK_HEALTH_COUNT + 2 + 2 * i < check.Count; i++)
                {
                    BatteryType battery;
                    BatterHealthStatusEnum status;
                    if (Enum.TryParse(check[CHECK_HEALTH_COUNT + 1 + 2 * i], out battery))
                    {
                        health[battery] = Enum.TryParse(check[CHECK_HEALTH_COUNT + 2 + 2 * i], out status)
                            ? status : BatterHealthStatusEnum.BATTERYSTATUSUNKNOWN;
                    }
                }
            }
            return health;
        }

        public List<string> GetAndSendBatteryInformation()
        {
            return RunBatteryModule("Log");
        }

        /// <summary>The charge in percent of each battery WMI lists: the first is the internal one.</summary>
        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining()
        {
            var charge = new Dictionary<BatteryType, double>();
            List<object> values = Query("SELECT EstimatedChargeRemaining FROM Win32_Battery", "EstimatedChargeRemaining");
            for (int i = 0; i < values.Count && i < 2; i++)
            {
                charge[i == 0 ? BatteryType.Internal : BatteryType.External] = Convert.ToDouble(values[i]);
            }
            return charge;
        }

        /// <summary>The batteries' instance names in WMI's battery status.</summary>
        public List<string> GetBatteryInstanceName()
        {
            var names = new List<string>();
            foreach (object name in Query(@"root\WMI", "SELECT InstanceName FROM BatteryStatus", "InstanceName"))
            {
                names.Add(name.ToString());
            }
            return names;
        }

        private static string CheckLine(int index)
        {
            List<string> check = RunBatteryModule("Check");
            return check.Count > index ? check[index] : string.Empty;
        }

        /// <summary>The program's output lines; empty when it isn't there or failed.</summary>
        private static List<string> RunBatteryModule(string method)
        {
            return new BatteryManage().BatteryModule(method) as List<string> ?? new List<string>();
        }

        private static List<object> Query(string query, string property)
        {
            return Query(@"root\CIMV2", query, property);
        }

        private static List<object> Query(string scope, string query, string property)
        {
            var values = new List<object>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementBaseObject row in searcher.Get())
                    {
                        if (row[property] != null)
                        {
                            values.Add(row[property]);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return values;
        }
    }
}

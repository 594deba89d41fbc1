using System;
using System.Collections.Generic;
using System.Linq;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using NotebookControl;

namespace BatteryCheckBL
{
    /// <summary>A battery's health as the battery program reports it.</summary>
    public enum BatterHealthStatusEnum
    {
        BATTERYSTATUSOK,
        BATTERYSTATUSWORN,
        BATTERYSTATUSUNKNOWN
    }

    /// <summary>
    /// The battery facts the battery program reports, read from the notebook's control driver: the
    /// batteries (the first is the internal one, a second the external sheet battery), their charge
    /// and health, and the battery care function (BCF) that limits the charge.
    /// </summary>
    public class BatteryStatus
    {
        private readonly List<BatteryPack> _batteries = NotebookControlDevice.GetBatteries();

        public bool IsBatteryExist()
        {
            return _batteries.Count > 0;
        }

        public bool IsSupportBCF()
        {
            return NotebookControlDevice.IsBatteryCareSupported();
        }

        public bool IsEnableBCF()
        {
            return NotebookControlDevice.IsBatteryCareEnabled();
        }

        /// <summary>The number of battery drivers, one per battery; false when there is no battery.</summary>
        public bool GetBatteryDriverNum(ref int batteryDriverNum)
        {
            batteryDriverNum = _batteries.Count;
            return _batteries.Count > 0;
        }

        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            return Batteries().ToDictionary(b => b.Key, b => Health(b.Value));
        }

        /// <summary>Each battery's charge in percent.</summary>
        public Dictionary<BatteryType, double> GetEstimatedChargeRemaining()
        {
            return Batteries().ToDictionary(b => b.Key, b => b.Value.Charge);
        }

        /// <summary>
        /// The collected battery information, newest first, one line per battery and collection:
        /// date time,battery,charge,full charge capacity,design capacity,cycle count,health.
        /// </summary>
        public List<string> GetAndSendBatteryInformation()
        {
            return BatteryInfoLog.Lines();
        }

        internal Dictionary<BatteryType, BatteryPack> Batteries()
        {
            var batteries = new Dictionary<BatteryType, BatteryPack>();
            foreach (BatteryPack pack in _batteries.Take(2))
            {
                BatteryType type;
                if (!Enum.TryParse(pack.Type, out type))
                {
                    type = batteries.Count == 0 ? BatteryType.Internal : BatteryType.External;
                }
                batteries[type] = pack;
            }
            return batteries;
        }

        internal static BatterHealthStatusEnum Health(BatteryPack pack)
        {
            if (string.IsNullOrEmpty(pack.Health))
            {
                return BatterHealthStatusEnum.BATTERYSTATUSUNKNOWN;
            }
            return string.Equals(pack.Health, "OK", StringComparison.OrdinalIgnoreCase)
                ? BatterHealthStatusEnum.BATTERYSTATUSOK : BatterHealthStatusEnum.BATTERYSTATUSWORN;
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BatteryCheckBL;
using MiteVelToolkit.HighPrivilegeCommonFunc;

namespace BatteryCheckPL.ViewModel
{
    /// <summary>One battery's line on the check page: its name and its health.</summary>
    public class BatteryHealthItem
    {
        public string Battery { get; set; }
        public string Health { get; set; }
    }

    /// <summary>The check page's model: the health of each battery the driver reports.</summary>
    public class BatteryCheckModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<BatteryHealthItem> Batteries { get; private set; }

        public BatteryCheckModel()
        {
            Batteries = new List<BatteryHealthItem>();
        }

        /// <summary>Reads each battery's health again.</summary>
        public void RefreshBatteryHealthDiagnostics()
        {
            Batteries = new BatteryStatus().GetBatteryHealth().Select(battery => new BatteryHealthItem
            {
                Battery = LocalizationService.GetString(battery.Key == BatteryType.External ? "External" : "Internal"),
                Health = LocalizationService.GetString(battery.Value.ToString())
            }).ToList();
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Batteries"));
            }
        }
    }
}

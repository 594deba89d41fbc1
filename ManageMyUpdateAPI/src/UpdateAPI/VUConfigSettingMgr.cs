/*
 * Holds the update preferences as plain boolean auto-properties that start false, with no
 * validation and no change notification; nothing in this class reads, saves or applies them.
 */
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVelToolkit.App;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Logger;

namespace ManageMyUpdateAPI.UpdateAPI
{
    public class VUConfigSettingMgr
    {
        public bool PELVOVANAutoUpdate { get; set; }
        public bool OnlyAutoUpdateCritical { get; set; }
        public bool VSSU { get; set; }
        public bool NotifyInternetVSSU { get; set; }
        public bool NotifyImportantInfomation { get; set; }
        public bool NotifyHighPriorityInformationOnly { get; set; }
        public bool NotifyShutdownRestartRequired { get; set; }
        public bool NotifyConnectedToPAYG { get; set; }
        public bool AllowRestartLater { get; set; }
    }
}

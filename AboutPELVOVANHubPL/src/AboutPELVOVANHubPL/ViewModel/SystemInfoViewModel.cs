/*
 * View model for the system information page, exported to MEF and set as SystemInfoView's
 * DataContext. The constructor sets the localized title synchronously, then starts a background
 * thread that fetches the system information. The thread assigns SysInfoDetails, whose setter
 * raises PropertyChanged so the bindings refresh when the data arrives. Until then SysInfoDetails
 * is null.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.APIs;
using System.Threading;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.App;


namespace AboutPELVOVANHubPL.ViewModel
{
    [Export]
    class SystemInfoViewModel : BaseViewModel
    {
        readonly ISystemInfomation _systemInfomation;

        #region Properties

        public string FilterPluginTitle
        {
            get;
            set;
        }

        private SystemInfomation _sysInfoDetails;
        public SystemInfomation SysInfoDetails
        {
            get { return _sysInfoDetails; }
            set
            {
                _sysInfoDetails = value;
                OnPropertyChanged("SysInfoDetails");
            }
        }

        #endregion //Properties

        [ImportingConstructor]
        public SystemInfoViewModel(ISystemInfomation si, ILocalizationService localizationService)
        {
            _si = si;

            // IsBackground means this thread does not keep the process alive at shutdown.
            _sysInfoInitThread = new Thread(InitSysInfoThread);
            _sysInfoInitThread.IsBackground = true;
            _sysInfoInitThread.Name = "MiteVel System Info Initialization worker";
            _sysInfoInitThread.Priority = ThreadPriority.Normal;


            // Search Filtering Support
            FilterPluginTitle = localizationService.GetLocalizedResource("AboutPELVOVANHub", "09.00_Heading_C").ToString();

            // Started last, after _si and the title are assigned, so the worker sees _si set.
            _sysInfoInitThread.Start(this);
        }

        private void InitSysInfoThread(Object sender)
        {
            // This runs on the worker thread and assigns through the property, so the change
            // notification is raised from that thread.
            SysInfoDetails = _si.GetSystemInformation();
        }

        private Thread _sysInfoInitThread;

        private ISystemInfomation _si;
    }
}

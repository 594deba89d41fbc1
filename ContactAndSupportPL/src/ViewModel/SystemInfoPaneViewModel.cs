namespace ContactAndSupportPL.ViewModel
{
    using System.ComponentModel.Composition;
	using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using MiteVelToolkit.APIs;
    using MiteVelToolkit.BaseClasses;
    using MiteVelToolkit.Localization;
    /// <summary>
    /// SystemInfoPaneViewModel is a View Model class which is responsible to expose System Information Data
    /// </summary>
    [Export]
    public class SystemInfoPaneViewModel : BaseViewModel
    {        
        private SystemInfomation _sysInfoDetails;
        private Thread _sysInfoInitThread;
        private ISystemInfomation _si = null;
        /// <summary>
        /// Gets or sets SysInfoDetails
        /// </summary>
        public SystemInfomation SysInfoDetails
        {
            get
            {
                return this._sysInfoDetails;
            }

            // SysInfoDetails change notification is raised on every assignment, even when the same
            // object is set again.
            set
            {
                this._sysInfoDetails = value;
                this.OnPropertyChanged("SysInfoDetails");
            }
        }
       
        /// <summary>
        /// Importing constructor which is invoked by MEF returns instance of SystemInfomationpanelviewmodel
        /// </summary>
        /// <param name="si">ISystemInfomation</param>
        /// <param name="localizationService">ILocalizationService</param>
        [ImportingConstructor]
        public SystemInfoPaneViewModel(ISystemInfomation si, ILocalizationService localizationService)
        {            
            this._si = si;            
            // The data is fetched synchronously while MEF builds this part, so composition waits
            // for the query. It is not refreshed afterwards unless SysInfoDetails is reassigned.
            this.SysInfoDetails = _si.GetSystemInformation();
        }
    }
}

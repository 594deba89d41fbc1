namespace NorlaLia.ViewModel
{
    using System.Threading;
    using Logger = MiteVelToolkit.Logger;
    using MiteVelToolkit.PubSub;
    using MiteVelToolkit.App;
    using BaseClasses = MiteVelToolkit.BaseClasses;
    using System.ComponentModel.Composition;
    using System.Runtime.CompilerServices;
    using Localization = MiteVelToolkit.Localization;
    using MiteVelToolkit.APIs;

    /// <summary>
    /// Presentation model class that will expose PELVOVAN information like model name, model serial number ,OS and RAM information
    /// </summary>
    [Export]
    public class SystemInfoPaneViewModel : BaseClasses.BaseViewModel
    {
        /// <summary>
        /// _sysInfoDetails member variable
        /// </summary>
        private SystemInfomation _sysInfoDetails;

        /// <summary>
        /// Variable to hold the worker thread that will get the system information
        /// </summary>
        private System.Threading.Thread _sysInfoInitThread;

        /// <summary>
        /// Variable for ISystemInfomation
        /// </summary>
        private ISystemInfomation _si;

        /// <summary>
        /// Provides access to the SystemInfomation
        /// </summary>
        public SystemInfomation SysInfoDetails
        {
            get
            {
                return this._sysInfoDetails; 
            }
            set
            {
                this._sysInfoDetails = value;
                OnPropertyChanged("SysInfoDetails");
            }
        }

        /// <summary>
        /// SystemInfoPaneViewModel Constructor
        /// </summary>
        [ImportingConstructor]
        public SystemInfoPaneViewModel(ISystemInfomation si, Localization.ILocalizationService localizationService)
        {
            // The system information is read synchronously during construction, so MEF composition
            // waits for it; the declared worker thread is never started here.
            this._si = si;
            // Set through the property so the first value raises a change notification like any
            // later one.
            this.SysInfoDetails = this._si.GetSystemInformation();
        }
    }
}

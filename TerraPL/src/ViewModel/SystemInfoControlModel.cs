/*
 * A view model exported through MEF that loads system information once, during construction. It
 * gets the information from the imported ISystemInfomation service and exposes it as a property
 * that raises change notifications.
 */
using System.ComponentModel.Composition;
using System.Threading;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.APIs;
using MiteVelToolkit.Localization;

namespace TerraPL.ViewModel
{
    [Export(typeof(SystemInfoControlModel))]
    public class SystemInfoControlModel : BaseViewModel
    {
        #region Field

        private SystemInfomation _sysInfoDetails;
        private Thread _sysInfoInitThread;
        private ISystemInfomation _si;
        public SystemInfomation SysInfoDetails
        {
            get
            {
                return _sysInfoDetails;
            }
            set
            {
                _sysInfoDetails = value;
                OnPropertyChanged("SysInfoDetails");
            }
        }
        #endregion

        #region Constructor
        [ImportingConstructor]
        public SystemInfoControlModel(ISystemInfomation si, ILocalizationService localizationService )
        {
            _si = si;
            // Runs synchronously in the constructor, so creating this model through composition
            // waits until GetSystemInformation returns.
            SysInfoDetails = _si.GetSystemInformation();
        }
        #endregion
    }
}

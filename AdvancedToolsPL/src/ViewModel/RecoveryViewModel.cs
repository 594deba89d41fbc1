/*
 * Backs the recovery page. Each tool arrives through an optional MEF import, and
 * RefreshAvailability turns each present tool's own check into a bindable flag. The commands call
 * the tools. Recovery media and READ first pass LaunchRecoveryTool's installer and install checks,
 * while restore and reboot to BIOS first ask the user to confirm.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using AdvancedToolsAPI;
using AdvancedToolsBL;
using AdvancedToolsPL.View;
using MiteVelToolkit.BaseClasses;

namespace AdvancedToolsPL.ViewModel
{
    /// <summary>
    /// View model for the recovery and restore page: which recovery tools this computer has, and
    /// their launch, each behind the checks the recovery tools share (LaunchCommonFunctions).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RecoveryViewModel : BaseViewModel
    {
        /// <summary>
        /// AllowDefault lets composition succeed when no part exports the contract. The field then
        /// stays null, which RefreshAvailability reads as unavailable.
        /// </summary>
        [Import(AllowDefault = true)]
        private ICreateRecoveryMedia _createRecoveryMedia = null;
        [Import(AllowDefault = true)]
        private IREAD _read = null;
        [Import(AllowDefault = true)]
        private IRestore _restore = null;
        [Import(AllowDefault = true)]
        private ISystemRestore _systemRestore = null;
        [Import(AllowDefault = true)]
        private IDataRestore _dataRestore = null;
        [Import(AllowDefault = true)]
        private IVRC _vrc = null;
        [Import(AllowDefault = true)]
        private IRebootToBios _rebootToBios = null;
        [Import(AllowDefault = true)]
        private IPelvovanStartupSettings _startupSettings = null;

        /// <summary>
        /// Backing fields of the flags; they are all false until the first RefreshAvailability sets
        /// them.
        /// </summary>
        private bool _isCrmAvail;
        private bool _isReadAvail;
        private bool _isRecoveryAvail;
        private bool _isDataRestoreAvail;
        private bool _isVrcAvail;
        private bool _isRebootToBiosVisible;
        private bool _isStartupSettingsAvail;

        public RecoveryViewModel()
        {
            // Recovery media and READ go through LaunchRecoveryTool with their tool type, and the
            // launch lambda runs only when every check passes.
            LaunchCrmCommand = new DelegateCommand(() => LaunchRecoveryTool(VCRExeType.Crm, () => _createRecoveryMedia.LaunchCRM()));
            LaunchReadCommand = new DelegateCommand(() => LaunchRecoveryTool(VCRExeType.Read, () => _read.LaunchREAD()));
            // Restore and reboot to BIOS ask for confirmation first; the other tools launch
            // directly.
            RestoreCommand = new DelegateCommand(Restore);
            SystemRestoreCommand = new DelegateCommand(() => _systemRestore.LaunchSystemRestore());
            DataRestoreCommand = new DelegateCommand(() => _dataRestore.LaunchDataRestore());
            LaunchVrcCommand = new DelegateCommand(() => _vrc.LaunchVRC());
            RebootToBiosCommand = new DelegateCommand(RebootToBios);
            StartupSettingsCommand = new DelegateCommand(() => _startupSettings.LaunchVSSD());
        }

        public ICommand LaunchCrmCommand { get; private set; }
        public ICommand LaunchReadCommand { get; private set; }
        public ICommand RestoreCommand { get; private set; }
        public ICommand SystemRestoreCommand { get; private set; }
        public ICommand DataRestoreCommand { get; private set; }
        public ICommand LaunchVrcCommand { get; private set; }
        public ICommand RebootToBiosCommand { get; private set; }
        public ICommand StartupSettingsCommand { get; private set; }

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged. The setters are
        /// private, so only RefreshAvailability changes the flags.
        /// </summary>
        public bool IsCrmAvail { get { return _isCrmAvail; } private set { _isCrmAvail = value; OnPropertyChanged("IsCrmAvail"); } }
        public bool IsReadAvail { get { return _isReadAvail; } private set { _isReadAvail = value; OnPropertyChanged("IsReadAvail"); } }
        public bool IsRecoveryAvail { get { return _isRecoveryAvail; } private set { _isRecoveryAvail = value; OnPropertyChanged("IsRecoveryAvail"); } }
        public bool IsDataRestoreAvail { get { return _isDataRestoreAvail; } private set { _isDataRestoreAvail = value; OnPropertyChanged("IsDataRestoreAvail"); } }
        public bool IsVrcAvail { get { return _isVrcAvail; } private set { _isVrcAvail = value; OnPropertyChanged("IsVrcAvail"); } }
        public bool IsRebootToBiosVisible { get { return _isRebootToBiosVisible; } private set { _isRebootToBiosVisible = value; OnPropertyChanged("IsRebootToBiosVisible"); } }
        public bool IsStartupSettingsAvail { get { return _isStartupSettingsAvail; } private set { _isStartupSettingsAvail = value; OnPropertyChanged("IsStartupSettingsAvail"); } }

        /// <summary>
        /// Asks each tool whether it is available here. The recovery partition check goes to the
        /// agent, so this runs off the UI thread.
        /// </summary>
        public void RefreshAvailability()
        {
            // The flags change one at a time in this order. If a check throws, the task ends there
            // and the later flags keep their old values.
            Task.Run(() =>
            {
                // The && short-circuits, so a missing import gives false without being called.
                IsCrmAvail = _createRecoveryMedia != null && _createRecoveryMedia.IsCRMAvail();
                IsReadAvail = _read != null && _read.IsREADAvail();
                IsRecoveryAvail = _restore != null && _restore.IsRecoveryAvail();
                IsDataRestoreAvail = _dataRestore != null && _dataRestore.IsDataRestoreAvail();
                IsVrcAvail = _vrc != null && _vrc.IsVRCAvail();
                IsRebootToBiosVisible = _rebootToBios != null && _rebootToBios.IsRebootToBiosVisable();
                IsStartupSettingsAvail = _startupSettings != null && _startupSettings.IsVSSDAvailable();
            });
        }

        /// <summary>
        /// While the recovery tools are being installed or removed, says so; where the tool is not
        /// installed, offers to get it (the software page, or support without the update program).
        /// </summary>
        private void LaunchRecoveryTool(VCRExeType exeType, Action launch)
        {
            LaunchCommonFunctions common = LaunchCommonFunctions.Instance;
            VCRRunningType runningType;
            // An install or removal in progress takes precedence: the dialog gets the tool type
            // and the installer's state, and nothing launches.
            if (common.IsVCRecoveryRunning(out runningType))
            {
                common.ShowVCRRunningDialog(exeType, runningType);
            }
            else if (!common.IsEXEExist(exeType))
            {
                // Declining the not-installed dialog ends here. Accepting goes to the software hub
                // when the update software exists; otherwise a second dialog may open contact and
                // support.
                if (common.ShowNotInstallDialog(false, exeType))
                {
                    if (common.IsVUSoftwareExist())
                    {
                        common.NavigateToSoftwareHub();
                    }
                    else if (common.ShowVUNotExistDialog())
                    {
                        common.LaunchContactAndSupport();
                    }
                }
            }
            else
            {
                // Reached only when no installer is running and the tool's executable is present.
                launch();
            }
        }

        private void Restore()
        {
            // The restore call runs only after the user confirms in the boot dialog; on cancel
            // nothing happens.
            if (LaunchCommonFunctions.Instance.ShowBootPEDialog())
            {
                _restore.RestoreToRecoveryConfig();
            }
        }

        private void RebootToBios()
        {
            // The comparison with true treats both a false and a null result as no.
            if (new YesNoDialog().ShowDialog() == true)
            {
                _rebootToBios.RebootToBios();
            }
        }
    }
}

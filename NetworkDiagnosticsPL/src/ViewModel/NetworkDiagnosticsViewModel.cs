/*
 * Drives a network repair sequence for a view. A command starts AutoFix1 on a background thread,
 * which checks internet access and then tries wired, wireless, mobile broadband and general
 * network repairs in turn until one succeeds, the user cancels, or all fail. Progress and results
 * reach the view through properties that raise change notifications and through a call queued on
 * the view's dispatcher. The start and end of each pass are also broadcast to other modules. If
 * nothing worked and no cancel came, the Windows network troubleshooter is launched and the
 * connection is checked again.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.StateManager;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Metrics;


using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsPL.ViewModel
{
    [Export]
    public class NetworkDiagnosticsViewModel : BaseViewModel
    {
        #region Metrics
        private const string MeticsArea = "NetworkDiag";
        private const string MeticsActionConnected = "Connected";
        private const string MeticsActionWindowsND = "WindowsND";
        private const string MeticsActionRefreshButton = "RefreshButton";
        private const string MeticsResultLan = "Lan";
        private const string MeticsResultWlan = "Wlan";
        private const string MeticsResultWwan = "Wwan";
        private const string MeticsResultNone = "None";
        private const string MeticsResultClick = "Click";
        #endregion
        /// <summary>
        /// Stays false until the first AutoFix command; from then on each further command is logged
        /// as a refresh-button click.
        /// </summary>
        bool IsRefresh = false;

        [Import]
        private ILocalizationService _localizationService = null;

        [Import]
        INetworkDiagnosticsAPI _networkDiagnosticsAPI;

        /// <summary>
        /// Static, so every instance of this view model shares one run; it is non-null while a run
        /// is in progress and is reset to null when that run ends.
        /// </summary>
        private static Thread _ExecuteThread = null;
        /// <summary>
        /// Status key for the view; AutoFix1 and the step methods move it through autoFixStep0 to
        /// autoFixStep4, and UpdateUIState then sets an autoFixStatus value.
        /// </summary>
        private string _autoFixProcessState = "autoFixStep0";
        private bool _internetConnectionState = false;
        private bool _interactionVisible;
        /// <summary>
        /// Replaced by the out argument of GetNetworkCategoryInfo in UpdateUIState.
        /// </summary>
        private NetworkCategoryInfo[] _networkCategoryInfo = new NetworkCategoryInfo[3];
        private bool _cancelButtonVisible;
        private bool _helpConnectButtonVisible;
        private bool _hardwareSwitchVisible;
        private string _networkMapType = NetworkCategory.StandaloneNetwork.ToString();

        private bool _cancelButtonEnabled = true;
        private bool _wwanConnected = false;
        /// <summary>
        /// Set by CancelAutoFix and read by the worker thread between repair steps and in the
        /// hardware switch wait; AutoFix1 clears it near the end of a pass.
        /// </summary>
        private bool _cancelClicked = false;
        /// <summary>
        /// HWSwitchEventHandler sets SwitchOnAREvent when the switch reports On; TurnOnSwitch
        /// blocks until this event or CancelAREvent is signalled.
        /// </summary>
        private EventWaitHandle SwitchOnAREvent = new AutoResetEvent(false);
        private EventWaitHandle CancelAREvent = new AutoResetEvent(false);

        /// <summary>
        /// Static like _ExecuteThread, so the lock in AutoFixAsync spans all instances.
        /// </summary>
        private  static object _SyncRoot = new Object();


        /// <summary>
        /// When null, UpdateUiForCancelling skips the view update.
        /// </summary>
        public NetworkDiagnosticsPL.View.NetworkDiagnosticsView myNDView;
        private AutoFixBackgroundWorkers pbw;
        #region Getter/Setters

        /// <summary>
        /// Holds a bool but exposes it as true.ToString() or false.ToString(). The setter compares
        /// exact strings, so only "True" sets the flag and any other text, such as "true", clears
        /// it.
        /// </summary>
        public string InternetConnectState
        {
            get
            {
                if (_internetConnectionState== true)
                {
                    return true.ToString();
                }
                else
                {
                    return false.ToString();
                }
            }
            set
            {
                if(value == _internetConnectionState.ToString())
                {
                    return;
                }

                if(value == true.ToString())
                {
                    _internetConnectionState = true;
                }
                else
                {
                    _internetConnectionState = false;
                }
                OnPropertyChanged("InternetConnectState");

            }
        }
        public string AutoFixProcessState
        {
            get
            {
                return _autoFixProcessState;
            }
            set
            {
                if(value != _autoFixProcessState)
                {
                    _autoFixProcessState = value;
                    OnPropertyChanged("AutoFixProcessState");
                }
            }
        }

        public string NetworkMapType
        {
            get
            {
                return _networkMapType;
            }
            set
            {
                if (value != _networkMapType)
                {
                    _networkMapType = value;
                    OnPropertyChanged("NetworkMapType");
                }
            }
        }

        /// <summary>
        /// Unlike AutoFixProcessState and NetworkMapType, these bool setters raise PropertyChanged
        /// even when the value is unchanged.
        /// </summary>
        public bool InteractionVisible
        {
            get
            {
                return _interactionVisible;
            }
            set
            {
                _interactionVisible = value;
                OnPropertyChanged("InteractionVisible");
            }
        }

        public bool CancelButtonVisible
        {
            get
            {
                return _cancelButtonVisible;
            }
            set
            {
                _cancelButtonVisible = value;
                OnPropertyChanged("CancelButtonVisible");
            }
        }

        public bool CancelButtonEnabled
        {
            get
            {
                return _cancelButtonEnabled;
            }
            set
            {
                _cancelButtonEnabled = value;
                OnPropertyChanged("CancelButtonEnabled");
            }
        }

        public bool HelpConnectButtonVisible
        {
            get
            {
                return _helpConnectButtonVisible;
            }
            set
            {
                _helpConnectButtonVisible = value;
                OnPropertyChanged("HelpConnectButtonVisible");
            }
        }

        public bool HardwareSwitchVisible
        {
            get
            {
                return _hardwareSwitchVisible;
            }
            set
            {
                _hardwareSwitchVisible = value;
                OnPropertyChanged("HardwareSwitchVisible");
            }
        }
        #endregion

        #region API Method
        /// <summary>
        /// Runs one full repair pass and returns whether internet access was reached. It blocks on
        /// every API call and in the switch wait, and the command path runs it on a background
        /// thread through AutoFixAsync.
        /// </summary>
        public bool AutoFix1()
        {
            bool isConnected;


            // Tells other modules that a pass has started; the RefreshInternetIcon message at the
            // end carries the result.
            RefreshInternetIconXME RefreshInternetIcon = new RefreshInternetIconXME();
            RefreshInternetIcon.EventTarget = "StartAutoFix";
            CrossModuleCommunication<RefreshInternetIconXME>.Publish(RefreshInternetIcon);

            isConnected = false;
            _wwanConnected = false;

            // The handler stays attached for the pass and is detached before returning; a new
            // delegate with the same target and method removes the one added here.
            _networkDiagnosticsAPI.RegistryChangeEvent += new EventHandler<WHSwitchStateArgs>(HWSwitchEventHandler);

            // Start and Connect UI status
            HelpConnectButtonVisible = false;
            InteractionVisible = false;
            CancelButtonEnabled = true;
            CancelButtonVisible = true;
            AutoFixProcessState = "autoFixStep0";
            // The state is shown as False first, so the view shows no connection while
            // IsConnectedToInternet runs.
            isConnected = false;
            InternetConnectState = isConnected.ToString();
            isConnected = _networkDiagnosticsAPI.IsConnectedToInternet();
            InternetConnectState = isConnected.ToString();

            // Each repair runs only if every earlier one failed and no cancel was seen, in the
            // order LAN, WLAN, WWAN, general issues, and the first success ends the chain. For
            // example, if LAN fails and WLAN succeeds, WWAN and the general repair are never
            // called and the Wlan metric is logged.
            if (!isConnected && !_cancelClicked)
            {
                if (AutoFixLAN())
                {
                    MetricsController.LogItem(MeticsArea, MeticsActionConnected, MeticsResultLan);
                    isConnected = true;
                }
                else if (!_cancelClicked)
                {
                    if (AutoFixWLAN())
                    {
                        MetricsController.LogItem(MeticsArea, MeticsActionConnected, MeticsResultWlan);
                        isConnected = true;
                    }
                    else if (!_cancelClicked)
                    {
                        if (AutoFixWWAN())
                        {
                            MetricsController.LogItem(MeticsArea, MeticsActionConnected, MeticsResultWwan);
                            isConnected = true;
                            // Lets UpdateUIState choose autoFixStatus2.
                            _wwanConnected = true;
                        }
                        else if (!_cancelClicked)
                        {
                            // Fix Network Issues
                            if (AutoFixNetworkIssues())
                            {
                                isConnected = true;
                            }
                            else
                            {
                                MetricsController.LogItem(MeticsArea, MeticsActionConnected, MeticsResultNone);
                                isConnected = false;
                            }
                        }
                    }
                }

            }

            // The cancel button and the view's cancelling state are reset before the result is
            // shown, whether the pass succeeded, failed or was cancelled.
            CancelButtonVisible = false;
            UpdateUiForCancelling(false);
            UpdateUIState(isConnected);

            // Only a pass that failed without a cancel falls back to the Windows troubleshooter;
            // after LaunchWindowsNDUI returns, the connection is checked and shown again.
            if (!_cancelClicked && !isConnected)
            {
                MetricsController.LogItem(MeticsArea, MeticsActionWindowsND, MeticsResultClick);
                _networkDiagnosticsAPI.LaunchWindowsNDUI();
                isConnected = _networkDiagnosticsAPI.IsConnectedToInternet();
                UpdateUIState(isConnected);
            }

            if(!isConnected)
            {
                InteractionVisible = true;
            }

            HelpConnectButtonVisible = true;
            // Cleared here so a cancel from this pass does not stop the next one.
            _cancelClicked = false;


            // Broadcasts the final connection result to other modules.
            RefreshInternetIconXME RefreshInternetIcon1 = new RefreshInternetIconXME();
            RefreshInternetIcon1.EventTarget = "RefreshInternetIcon";
            RefreshInternetIcon1.IsInternetConnected = isConnected;
            CrossModuleCommunication<RefreshInternetIconXME>.Publish(RefreshInternetIcon1);
            _networkDiagnosticsAPI.RegistryChangeEvent -= new EventHandler<WHSwitchStateArgs>(HWSwitchEventHandler);
            return isConnected;
        }
        #endregion
        #region Command
        public ICommand AutoFixCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        #endregion
        /// <summary>
        /// Turns a connection result into a status key and, when connected, into the network map
        /// type. On success the key is autoFixStatus1, or autoFixStatus2 when the region is the
        /// USA, the culture name starts with "en" and the pass connected through WWAN. On failure
        /// it is autoFixStatus0.
        /// </summary>
        private void UpdateUIState(bool ConnectState)
        {
            ILocalizationSupport localizeSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();

            InternetConnectState = ConnectState.ToString();
            if (ConnectState)
            {
                AutoFixProcessState = "autoFixStatus1";
                if ((int) MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetRegionEnumValue() == (int) MiteVel.Utilities.VCUtilities.VCCommonFunc.CountryCode.USA
                    && localizeSupport.GetCurrentCultureName().StartsWith("en")
                    && _wwanConnected)
                {
                    AutoFixProcessState = "autoFixStatus2";
                }
                InteractionVisible = false;
                // A failure here is ignored, and the category comes from whatever array the field
                // still holds.
                try
                {
                    _networkDiagnosticsAPI.GetNetworkCategoryInfo(out _networkCategoryInfo);
                }
                catch(Exception)
                {
                }
                // Takes the first PublicNetwork or PrivateNetwork entry and keeps it; until one is
                // found, each entry replaces the previous one. For [StandaloneNetwork,
                // PrivateNetwork, PublicNetwork] the result is PrivateNetwork. A null or empty
                // array leaves Invalid, which becomes StandaloneNetwork below.
                NetworkCategory currentCategory = NetworkCategory.Invalid;
                if(_networkCategoryInfo != null)
                {
                    for(int i=0;i < _networkCategoryInfo.Length;i++)
                    {
                        if ((currentCategory != NetworkCategory.PublicNetwork) && (currentCategory != NetworkCategory.PrivateNetwork))
                        {
                            currentCategory = _networkCategoryInfo[i].Category;                            
                        }
                    }                   
                }
                if (currentCategory == NetworkCategory.Invalid)
                {
                    currentCategory = NetworkCategory.StandaloneNetwork;
                }
                NetworkMapType = currentCategory.ToString();
            }
            else
            {
                AutoFixProcessState = "autoFixStatus0";
            }
        }

        /// <summary>
        /// Runs on the API's registry change event while a pass is attached. On sets
        /// SwitchOnAREvent and any other state resets it, so TurnOnSwitch wakes only on an On
        /// report or a cancel.
        /// </summary>
        private void HWSwitchEventHandler(Object src, WHSwitchStateArgs hwSwitchState)
        {
            if (hwSwitchState.State == WHSwitchState.On)
            {
                SwitchOnAREvent.Set();
            }
            else
            {
                SwitchOnAREvent.Reset();
            }
        }

        /// <summary>
        /// Blocks with no timeout until either event is signalled; both are auto-reset, so the
        /// signal that wakes it is consumed.
        /// </summary>
        private void TurnOnSwitch()
        {
            WaitHandle[] waitAREvents =
            {
                SwitchOnAREvent,
                CancelAREvent

            };

            WaitHandle.WaitAny(waitAREvents);
        }
        /// <summary>
        /// Bound to AutoFixCommand; the first call only marks later calls as refreshes, and every
        /// call then asks AutoFixAsync for a run.
        /// </summary>
        private void AutoFix()
        {
            if (IsRefresh)
            {
                MetricsController.LogItem(MeticsArea, MeticsActionRefreshButton, MeticsResultClick);
            }
            else
            {
                IsRefresh = true;
            }
            AutoFixAsync();
        }
        /// <summary>
        /// Creates the AutoFixBackgroundWorkers instance on first use and reuses it afterwards.
        /// </summary>
        public void StartAutoFix()
        {
            if(pbw == null)
            {
                pbw = new AutoFixBackgroundWorkers();
            }
            pbw.StartAutoFix();
        }

        /// <summary>
        /// Starts a pass only when no run is active; while _ExecuteThread is set, further requests
        /// return without effect. Any exception from AutoFix1 is discarded, and as a background
        /// thread it does not keep the process alive at exit.
        /// </summary>
        private void AutoFixAsync()
        {
            if(_ExecuteThread == null)
            {
                lock (_SyncRoot)
                {
                    _ExecuteThread = new Thread(delegate()
                        {
                            try 
                            {
                                AutoFix1();
                            } 
                            catch
                            {
                            }
                            finally
                            {
                                // Cleared whenever the run ends, which lets the next click
                                // start a new run.
                                _ExecuteThread = null;
                            }
                        }
                    ); 
                    _ExecuteThread.IsBackground = true;
                    _ExecuteThread.Priority = ThreadPriority.Normal;
                    _ExecuteThread.Start();
                }
            }    
        }

        /// <summary>
        /// Shows the cancelling state, disables the button, then sets the flag and CancelAREvent. A
        /// repair call that is already running is not interrupted; the flag takes effect at the
        /// next check.
        /// </summary>
        private void CancelAutoFix()
        {
            UpdateUiForCancelling(true);
            AutoFixProcessState = "autoFixCancel";
            CancelButtonEnabled = false;
            _cancelClicked = true;
            CancelAREvent.Set();
        }
        /// <summary>
        /// Queues myNDView.UpdateUI on the view's dispatcher without waiting, since AutoFix1 calls
        /// this from the worker thread.
        /// </summary>
        private void UpdateUiForCancelling(bool state)
        {
            if(myNDView != null)
            {
                myNDView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
                    (NetworkDiagnosticsPL.View.NetworkDiagnosticsView.UpdateUIDelegate)
                    myNDView.UpdateUI, state);
            }
        }
        /// <summary>
        /// If the hardware switch is off, shows the switch hint and polls every 3.7 seconds until
        /// the switch is on or a cancel is seen. It then hides the hint and waits 3 seconds before
        /// the WLAN repair. As in the other steps, any ErrorCode other than
        /// ConnectToInternetSuccess counts as failure.
        /// </summary>
        private bool AutoFixWLAN()
        {
            ErrorCode result;
            AutoFixProcessState = "autoFixStep1";
            if (!_networkDiagnosticsAPI.IsWirelessHardwareSwitchOn())
            {
                HardwareSwitchVisible = true;
                while (!_cancelClicked && !_networkDiagnosticsAPI.IsWirelessHardwareSwitchOn())
                {
                    System.Threading.Thread.Sleep(3700);
                }
                HardwareSwitchVisible = false;
                System.Threading.Thread.Sleep(3000);
            }


            result = _networkDiagnosticsAPI.AutoFixWLAN();
            if (result != ErrorCode.ConnectToInternetSuccess)
            {
                return false;
            }

            return true;

        }
        private bool AutoFixLAN()
        {
            ErrorCode result;
            AutoFixProcessState = "autoFixStep2";
            result = _networkDiagnosticsAPI.AutoFixLAN();
            if (result != ErrorCode.ConnectToInternetSuccess)
            {
                return false;
            }

            return true;
        }
        private bool AutoFixWWAN()
        {
            ErrorCode result;
            // The WWAN repair runs only when the API reports WWAN hardware and the region enum
            // value equals this fixed value; otherwise the step fails without changing
            // AutoFixProcessState.
            if (_networkDiagnosticsAPI.IsWWANExist()
                && ((int)MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetRegionEnumValue() == 5388))
            {
                AutoFixProcessState = "autoFixStep3";
                // Not to check WWAN if it is not available
                result = _networkDiagnosticsAPI.AutoFixWWAN();
                if (result != ErrorCode.ConnectToInternetSuccess)
                {
                    return false;
                }

                return true;
            }
            return false;
        }
        private bool AutoFixNetworkIssues()
        {
            ErrorCode result;
            AutoFixProcessState = "autoFixStep4";
            result = _networkDiagnosticsAPI.AutoFixNetworkIssues();
            if (result != ErrorCode.ConnectToInternetSuccess)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Binds both commands to private methods; the API and localization fields are filled by
        /// import, not here.
        /// </summary>
        public NetworkDiagnosticsViewModel()
        {
            AutoFixCommand = new DelegateCommand(this.AutoFix, LockType.None);
            CancelCommand = new DelegateCommand(this.CancelAutoFix, LockType.None);
           

        }
    }
}

/*
 * Manages product licence activation for a settings page: it shows the stored key and e-mail, a
 * status line for the current licence and a result line for the last activation attempt. After MEF
 * satisfies the imports, OnImportsSatisfied loads the localized strings and refreshes the status
 * on a background task. The Activate command disables itself and runs ActivateProductAsync on a
 * task, which checks the connection. ActivateAndRefreshStatus then activates with the typed Key
 * and Email, reloads the status, maps both results to text through SetLicenseErrorText and
 * SetStatusErrorText, applies them on the UI dispatcher and publishes a status-change message. The
 * shared progress bar is shown around each background step.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows.Threading;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Localization;
using MiteVelToolkit.ProgressBar;
using MiteVelToolkit.PubSub;
using PELVOVANIntegrations.Tools;
using MiteVelToolkit.StateManager;

namespace PremiumToolsPL.ViewModel
{
    [Export]
    class PremiumToolsConfigViewModel : BaseViewModel, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Resource set name passed with each key in LoadLocalizedStrings.
        /// </summary>
        const string PluginName = "PremiumToolsPL";

        /// <summary>
        /// Keys for the activation result text (success, or invalid key or request) and for the
        /// licence status lines chosen in SetStatusErrorText.
        /// </summary>
        const string SuccessResourceKey = "01.5.10_LicenseError_8a";
        const string InvalidKeyOrRequestResourceKey = "01.5.10_LicenseError_8c";
        const string ExpiredResourceKey = "01.5.10_LicenseStatus_9b";
        const string WillExpireSoonResourceKey = "01.5.10_LicenseStatus_9a";
        const string PerpetualResourceKey = "01.5.10_LicenseStatus_9c";
        const string InGracePeriodResourceKey = "01.5.10_LicenseStatus_9d";
        const string ConnectToInternetResourceKey = "01.5.10_LicenseStatus_9e";
        const string DisabledResourceKey = "01.5.10_LicenseStatus_9f";

        /// <summary>
        /// Watermark texts; IsActivateEnabled treats an Email or Key equal to one of these as not
        /// yet entered.
        /// </summary>
        const string EmailAddressResourceKey = "01.5.10_EmailAddress_6a";
        const string RegistrationKeyWaterMark = "01.5.10_LicenseKey_6b";

        /// <summary>
        /// Keys for the progress bar text during activation, and for the must-connect message,
        /// which is used both by the connection check and for the matching activation error code.
        /// </summary>
        const string ProgressResourceKey = "01.7.06_ProcessName_2a";
        const string TitleResourceKey = "01.7.06_Heading_1";
        const string BrandingResourceKey = "01.7.06_LinkText_5";
        const string MustConnectResourceKey = "01.5.10_LicenseError_8b";

        /// <summary>
        /// The initializer gives a localization service at construction time; the [Import] can then
        /// replace it when MEF satisfies the imports.
        /// </summary>
        [Import] private ILocalizationService _localization = ApplicationService.GetInstanceOf<ILocalizationService>();
        [Import] private ILaunchBrowser _internetConnectionStatus;
        [Import] private IIoloCommon _ioloCommon;

        private string _registrationKeyWatermarkLocalized;
        private string _emailWatermarkLocalized;
        private string _progressTextLocalized;
        private string _progressBrandingLocalized;
        private string _titleLocalized;
        private string _couldNotConnectToInternetLocalized;
        private string _disabledLocalized;
        private string _expiredLocalized;
        private string _inGracePeriodLocalized;
        private string _perpetualLocalized;
        private string _willExpireSoonLocalized;
        private string _invalidKeyOrRequestLocalized;
        private string _successLocalized;
        private string _mustConnectLocalized;

        /// <summary>
        /// Manual enable flag for Activate. It starts true, is cleared while an activation runs and
        /// is set again when the results are applied; the effective value also needs Email and Key
        /// to be filled in.
        /// </summary>
        private bool _isActivateEnabled = true;
        private string _email;
        private bool _isLicenseErrorIconVisible;
        private bool _isStatusErrorIconVisible;
        private string _key;
        private string _licenseErrorText;
        private string _statusErrorText;

        private readonly IProgressData _progress = ApplicationService.GetInstanceOf<IProgressData>();

        public PremiumToolsConfigViewModel()
        {
            // CanExecute reads IsActivateEnabled, which is requeried through CommandManager once
            // background work finishes.
            Activate = new DelegateCommand(ActivateProduct, o => IsActivateEnabled);
        }

        /// <summary>
        /// OnImportsSatisfied calls this before starting the status refresh, so the text fields are
        /// filled before SetStatusErrorText and IsActivateEnabled read them.
        /// </summary>
        private void LoadLocalizedStrings()
        {
            _emailWatermarkLocalized = _localization.GetLocalizedResource<string>(PluginName, EmailAddressResourceKey);
            _registrationKeyWatermarkLocalized = _localization.GetLocalizedResource<string>(PluginName, RegistrationKeyWaterMark);
            _progressBrandingLocalized = _localization.GetLocalizedResource<string>(PluginName, BrandingResourceKey);
            _titleLocalized = _localization.GetLocalizedResource<string>(PluginName, TitleResourceKey);
            _progressTextLocalized = _localization.GetLocalizedResource<string>(PluginName, ProgressResourceKey);

            _perpetualLocalized = _localization.GetLocalizedResource<string>(PluginName, PerpetualResourceKey);
            _inGracePeriodLocalized = _localization.GetLocalizedResource<string>(PluginName, InGracePeriodResourceKey);
            _couldNotConnectToInternetLocalized = _localization.GetLocalizedResource<string>(PluginName, ConnectToInternetResourceKey);
            _disabledLocalized = _localization.GetLocalizedResource<string>(PluginName, DisabledResourceKey);
            _willExpireSoonLocalized = _localization.GetLocalizedResource<string>(PluginName, WillExpireSoonResourceKey);
            _successLocalized = _localization.GetLocalizedResource<string>(PluginName, SuccessResourceKey);
            _expiredLocalized = _localization.GetLocalizedResource<string>(PluginName, ExpiredResourceKey);
            _invalidKeyOrRequestLocalized = _localization.GetLocalizedResource<string>(PluginName, InvalidKeyOrRequestResourceKey);
            _mustConnectLocalized = _localization.GetLocalizedResource<string>(PluginName, MustConnectResourceKey);
        }

        private void RefreshStatus()
        {
            IoloLicenseStatus status;
            int daysRemaining;
            string serialKey;
            string email;
            // Reads the stored licence: the status, days left, e-mail and serial key come back
            // through out parameters.
            _ioloCommon.RefreshLicenseStatus(out status, out daysRemaining, out email, out serialKey, true);

            // Key and Email are replaced only when both are present, so text the user has typed
            // survives when no licence is stored.
            if (!String.IsNullOrEmpty(serialKey) && !String.IsNullOrEmpty(email))
            {
                Key = serialKey;
                Email = email;
            }


            // Runs on the background task started in OnImportsSatisfied; the callback writes the
            // status properties directly rather than through the dispatcher.
            SetStatusErrorText(status, daysRemaining, (statusText, iconVisible) =>
            {
                StatusErrorText = statusText;
                IsStatusErrorIconVisible = iconVisible;
            });
        }

        private void ActivateProduct()
        {
            // Disable activation while we are busy activating. This prevents spamming.
            IsActivateEnabled = false;
            // The work runs on a thread-pool task; the flag is set back to true on the UI thread
            // once the attempt ends.
            System.Threading.Tasks.Task.Factory.StartNew(ActivateProductAsync);
        }


        private void ActivateProductAsync()
        {
            // Indicate that activate is busy working
            _progress.EnableCancelButton = false;
            _progress.Title = _titleLocalized;
            _progress.IsIndeterminateProgress = true;
            _progress.ToolBranding = _progressBrandingLocalized;
            _progress.IsVisible = true;
            _progress.Description = _progressTextLocalized;

            // Enforce that a user must have a connection in order to activate
            if (_internetConnectionStatus.IsConnectionAllowed(true, true))
            {
                ActivateAndRefreshStatus();
            }
            else
            {
                // Without a connection no activation call is made; the must-connect text and error
                // icon are shown and the button is re-enabled on the UI thread.
                AppCore.UIDispatcher.Invoke(new Action(() =>
                                                    {
                                                        LicenseErrorText = _mustConnectLocalized;
                                                        IsLicenseErrorIconVisible = true;
                                                        IsActivateEnabled = true;
                                                    }), DispatcherPriority.DataBind);
            }

            // The bar is hidden on both paths, then CanExecute is requeried on the UI thread so
            // the Activate button reflects IsActivateEnabled again.
            _progress.IsVisible = false;
            AppCore.UIDispatcher.Invoke(DispatcherPriority.DataBind, new Action(CommandManager.InvalidateRequerySuggested));
        }

        private void ActivateAndRefreshStatus()
        {
            string key = String.Empty;
            string email = String.Empty;
            string licenseText = String.Empty;
            string statusText = String.Empty;
            var licenseIconVisible = false;
            var statusIconVisible = false;

            // Activates with the _key and _email backing fields, which hold what is currently on
            // the page.
            IoloLicenseErrorCodes licenseCode =_ioloCommon.ActivateLicense(_key, _email);

            var daysRemaining = 0;
            IoloLicenseStatus status;
            // The status is read again after the activation attempt, whatever its outcome; the out
            // values overwrite the empty key and email locals.
            _ioloCommon.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, true);

            // Both mappers only fill locals here; the properties are set in one dispatcher call
            // below, so the bound values change on the UI thread.
            SetLicenseErrorText(licenseCode, (licenseStatusText, isLicenseIconVisible) =>
            {
                licenseText = licenseStatusText;
                licenseIconVisible = isLicenseIconVisible;
            });

            SetStatusErrorText(status, daysRemaining, (statusErrorText, isStatusIconVisible) =>
            {
                statusText = statusErrorText;
                statusIconVisible = isStatusIconVisible;
            });

            AppCore.UIDispatcher.Invoke(new Action(() =>
                                                {
                                                    // The refreshed key and email are copied to the page
                                                    // only after a successful activation, so a failed
                                                    // attempt leaves the user's input in place for
                                                    // correction.
                                                    if (licenseCode == IoloLicenseErrorCodes.None)
                                                    {
                                                        Key = key;
                                                        Email = email;
                                                    }
                                                    IsActivateEnabled = true;
                                                    StatusErrorText = statusText;
                                                    IsStatusErrorIconVisible = statusIconVisible;
                                                    LicenseErrorText = licenseText;
                                                    IsLicenseErrorIconVisible = licenseIconVisible;
                                                }), DispatcherPriority.DataBind);

            // Invoke above is synchronous, so the page is already updated when other modules
            // receive the status-change message.
            CrossModuleCommunication<IoloLicenseStatusChange>.Publish(new IoloLicenseStatusChange());
        }

        /// <summary>
        /// Maps a licence status to its text and an icon flag and hands both to the callback, so
        /// callers can apply them directly or collect them for the dispatcher. NotActivated gives
        /// empty text and a hidden icon, every other listed status shows the icon, and an unlisted
        /// value throws.
        /// </summary>
        private void SetStatusErrorText(IoloLicenseStatus status, int daysRemaning, Action<string, bool> processStatusText)
        {
            var statusIconVisible = true;
            var statusText = string.Empty;
            switch (status)
            {
                case IoloLicenseStatus.NotActivated:
                    statusIconVisible = false;
                    break;
                case IoloLicenseStatus.WillExpireSoon:
                    // Zero or negative days shows the expired text; otherwise the count is passed
                    // to String.Format as argument {0}, so 5 days remaining fills that placeholder
                    // with 5.
                    statusText = daysRemaning <= 0 ? _expiredLocalized : String.Format(_willExpireSoonLocalized, daysRemaning);
                    break;
                case IoloLicenseStatus.Expired:
                    statusText = _expiredLocalized;
                    break;
                case IoloLicenseStatus.Perpetual:
                    statusText = _perpetualLocalized;
                    break;
                case IoloLicenseStatus.InGracePeriod:
                    statusText = _inGracePeriodLocalized;
                    break;
                case IoloLicenseStatus.CouldNotConnectToInternet:
                    statusText = _couldNotConnectToInternetLocalized;
                    break;
                case IoloLicenseStatus.Disabled:
                    statusText = _disabledLocalized;
                    break;
                default:
                    throw new Exception("Iolo returned an invalid status on refresh");
            }

            processStatusText(statusText, statusIconVisible);
        }

        /// <summary>
        /// Maps an activation result to its text. The icon flag is always true, so every attempt,
        /// including a successful one, shows the licence line with its icon. Both invalid codes
        /// share one text, and an unlisted code throws.
        /// </summary>
        private void SetLicenseErrorText(IoloLicenseErrorCodes statusCode, Action<string, bool> processLicenseText)
        {
            var licenseText = string.Empty;

            switch (statusCode)
            {
                case IoloLicenseErrorCodes.None:
                    licenseText = _successLocalized;
                    break;
                case IoloLicenseErrorCodes.MustBeConnectedToInternet:
                    licenseText = _mustConnectLocalized;
                    break;
                case IoloLicenseErrorCodes.InvalidActivationRequest:
                    licenseText = _invalidKeyOrRequestLocalized;
                    break;
                case IoloLicenseErrorCodes.InvalidLicense:
                    licenseText = _invalidKeyOrRequestLocalized;
                    break;
                default:
                    throw new Exception("Iolo returned an invalid response on activate");
            }

            processLicenseText(licenseText, true);
        }

        public ICommand Activate { get; set; }

        /// <summary>
        /// Derived from the two icon flags; it has no setter, so their setters raise its change
        /// notification.
        /// </summary>
        public bool IsStatusAreaVisible { get { return IsLicenseErrorIconVisible || IsStatusErrorIconVisible; } }
        public bool IsActivateEnabled
        {
            // True only when the flag is set and both Email and Key are non-empty and differ from
            // their watermark texts; a Key still showing the watermark, for example, keeps
            // Activate disabled.
            get { return _isActivateEnabled && Email != _emailWatermarkLocalized && Key != _registrationKeyWatermarkLocalized && !String.IsNullOrEmpty(Email) && !String.IsNullOrEmpty(Key); }
            set 
            {
                _isActivateEnabled = value;
                OnPropertyChanged("IsActivateEnabled");
            }
        }

        public bool IsLicenseErrorIconVisible
        {
            get { return _isLicenseErrorIconVisible; }
            set
            {
                _isLicenseErrorIconVisible = value;
                OnPropertyChanged("IsLicenseErrorIconVisible");
                OnPropertyChanged("IsStatusAreaVisible");
            }
        }
        public bool IsStatusErrorIconVisible
        {
            get { return _isStatusErrorIconVisible; }
            set
            {
                _isStatusErrorIconVisible = value;
                OnPropertyChanged("IsStatusErrorIconVisible");
                OnPropertyChanged("IsStatusAreaVisible");
            }
        }
        public string StatusErrorText
        {
            get { return _statusErrorText; }
            set
            {
                _statusErrorText = value;
                OnPropertyChanged("StatusErrorText");
            }
        }
        public string LicenseErrorText
        {
            get { return _licenseErrorText; }
            set
            {
                _licenseErrorText = value;
                OnPropertyChanged("LicenseErrorText");
            }
        }


        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        /// <summary>
        /// MEF calls this once the imports are set, so the injected _ioloCommon and _localization
        /// are available here but not in the constructor. Strings load first, then a new task shows
        /// an indeterminate progress bar, refreshes the status and hides the bar.
        /// </summary>
        public void OnImportsSatisfied()
        {
            LoadLocalizedStrings();

            var threadInitLicense = new System.Threading.Tasks.Task(() =>
            {
                _progress.EnableCancelButton = false;
                _progress.IsIndeterminateProgress = true;
                _progress.IsVisible = true;
                _progress.ToolBranding = _progressBrandingLocalized;
                // The title is cleared, and the description comes from the "PremiumTools" resource
                // set rather than PluginName.
                _progress.Title = "";
                _progress.Description = _localization.GetLocalizedResource<string>("PremiumTools", "5.20_Text_3");

                RefreshStatus();

                _progress.IsVisible = false;
                // Requeries on the UI thread so Activate picks up the Key and Email that
                // RefreshStatus may have filled in.
                AppCore.UIDispatcher.Invoke(DispatcherPriority.DataBind, new Action(CommandManager.InvalidateRequerySuggested));
            });
            threadInitLicense.Start();
        }
    }
}

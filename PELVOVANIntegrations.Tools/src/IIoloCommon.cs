using System.ServiceModel;

namespace PELVOVANIntegrations.Tools
{
    /// <summary>
    /// The licence of the third-party optimisation tools: its state, activation and the upsell
    /// or licence page. One process hosts it over WCF; the others reach it through a proxy.
    /// </summary>
    [ServiceContract]
    public interface IIoloCommon
    {
        IoloLicenseStatus IoloStatus { get; }
        bool CanIoloRun { get; }
        bool ShowUpsell { get; }
        bool UACAccepted { get; }

        [OperationContract]
        IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false);

        [OperationContract]
        IoloLicenseErrorCodes ActivateLicense(string key, string email);

        [OperationContract]
        void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source);

        [OperationContract]
        void ReleaseIoloObjects();

        void ShowLicenseWarnings();
    }

    /// <summary>
    /// The licence's state, as the tools' library numbers it. The parts name the same states in
    /// several ways (the activation page's texts show which: "will expire soon" is the trial's
    /// text, "could not connect" the one for a date too far in the past), so those names are aliases.
    /// </summary>
    public enum IoloLicenseStatus
    {
        /// <summary>No licence: the upsell is offered.</summary>
        Unknown,
        Uninitialized = Unknown,
        NotFound = Unknown,
        NotActivated = Unknown,
        LicensedNotActivated,
        Trial,
        WillExpireSoon = Trial,
        Registered,
        Subscribed = Registered,
        Perpetual = Registered,
        GracePeriod,
        Graceperiod = GracePeriod,
        InGracePeriod = GracePeriod,
        Expired,
        LicensedTrialExpired = Expired,
        DateInTheFuture,
        Disabled = DateInTheFuture,
        DateTooInPast,
        CouldNotConnectToInternet = DateTooInPast
    }

    /// <summary>What a licence call gave, as the tools' library numbers it; 0 is success.</summary>
    public enum IoloLicenseErrorCodes
    {
        None,
        NoError = None,
        LicSuccess = None,
        UnLicensed,
        InvalidLicense,
        InvalidActivationRequest,
        LicENoSuchHardware,
        MustBeConnectedToInternet
    }

    /// <summary>Which part asks for the upsell or licence page.</summary>
    public enum IoloLicenseSource
    {
        IoloStatus,
        MiteVelMemory,
        MiteVelNetwork,
        MiteVelProgram,
        OCC,
        DISPLAY,
        IXBI,
        VDLS,
        VSTR
    }
}

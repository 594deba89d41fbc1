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

    /// <summary>The licence's state, by the names the parts use.</summary>
    public enum IoloLicenseStatus
    {
        Unknown,
        Uninitialized,
        NotFound,
        Trial,
        Registered,
        Subscribed,
        Perpetual,
        LicensedNotActivated,
        NotActivated,
        GracePeriod,
        Graceperiod = GracePeriod,
        InGracePeriod,
        WillExpireSoon,
        Expired,
        Disabled,
        DateInTheFuture,
        DateTooInPast,
        CouldNotConnectToInternet
    }

    /// <summary>What a licence call gave, by the names the parts use.</summary>
    public enum IoloLicenseErrorCodes
    {
        None,
        NoError,
        LicSuccess,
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
        DISPLAY,
        IXBI,
        VDLS,
        VSTR
    }
}

// Stand-in for the Windows Mobile Broadband API (mbnapi.tlb), the COM library that reports a
// machine's mobile-broadband modems. It holds the members NetworkDiagnosticsBL calls. This
// machine has no modem, so the managers list no interface, no connection and no profile, as the
// real managers do on a machine without a modem. The interfaces NetworkDiagnosticsBL declares itself (IMbnConnection,
// its events and the connection points, in NetworkDiagnosticsBL's MbnApi.cs) are not repeated here.
namespace MbnApi
{
    public enum MBN_CONNECTION_MODE
    {
        MBN_CONNECTION_MODE_PROFILE = 0,
        MBN_CONNECTION_MODE_TMP_PROFILE = 1
    }

    public enum MBN_ACTIVATION_STATE
    {
        MBN_ACTIVATION_STATE_NONE = 0,
        MBN_ACTIVATION_STATE_ACTIVATED = 1,
        MBN_ACTIVATION_STATE_ACTIVATING = 2,
        MBN_ACTIVATION_STATE_DEACTIVATED = 3,
        MBN_ACTIVATION_STATE_DEACTIVATING = 4
    }

    public enum MBN_CELLULAR_CLASS
    {
        MBN_CELLULAR_CLASS_NONE = 0,
        MBN_CELLULAR_CLASS_GSM = 1,
        MBN_CELLULAR_CLASS_CDMA = 2
    }

    public enum MBN_RADIO
    {
        MBN_RADIO_OFF = 0,
        MBN_RADIO_ON = 1
    }

    public struct MBN_INTERFACE_CAPS
    {
        public MBN_CELLULAR_CLASS cellularClass;
        public string deviceID;
    }

    public interface IMbnInterface
    {
        MBN_INTERFACE_CAPS GetInterfaceCapability();
        IMbnSubscriberInformation GetSubscriberInformation();
    }

    public interface IMbnSubscriberInformation
    {
        object TelephoneNumbers { get; }
    }

    public interface IMbnSignal
    {
        uint GetSignalStrength();
    }

    public interface IMbnRadio
    {
        MBN_RADIO SoftwareRadioState { get; }
        void SetSoftwareRadioState(MBN_RADIO radioState, out uint requestID);
    }

    public interface IMbnConnectionProfile
    {
        string GetProfileXmlData();
    }

    public interface IMbnInterfaceManager
    {
        /// <summary>The modems of the machine, as an array of IMbnInterface.</summary>
        object GetInterfaces();
    }

    public interface IMbnConnectionManager
    {
        /// <summary>The modems' connections, as an array of IMbnConnection (MbnApi.cs in NetworkDiagnosticsBL).</summary>
        object GetConnections();
    }

    public interface IMbnConnectionProfileManager
    {
        object GetConnectionProfiles(IMbnInterface mbnInterface);
    }

    public class MbnInterfaceManager : IMbnInterfaceManager
    {
        public object GetInterfaces()
        {
            return new IMbnInterface[0];
        }
    }

    public class MbnConnectionProfileManager : IMbnConnectionProfileManager
    {
        public object GetConnectionProfiles(IMbnInterface mbnInterface)
        {
            return new IMbnConnectionProfile[0];
        }
    }

    public class MbnConnectionManager : IMbnConnectionManager
    {
        public object GetConnections()
        {
            return new object[0];
        }
    }
}

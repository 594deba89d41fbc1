namespace NetworkDiagnosticsAPI.Entities
{
    /// <summary>
    /// Codes are grouped by ten thousands: 1 for internet, 2 for LAN, 3 for WLAN, 4 for WWAN and 5
    /// for system. Only 10000 means success. Every other value names a failure, so callers should
    /// test for equality with ConnectToInternetSuccess.
    /// </summary>
    public  class ErrorCode
    {
        public ErrorCode() { }

        /// <summary>
        /// An ErrorCode holds one of the codes below, so a code returned as a long can be kept as an
        /// ErrorCode and compared with the constants.
        /// </summary>
        public long Code { get; private set; }

        public static implicit operator ErrorCode(long code)
        {
            return new ErrorCode { Code = code };
        }

        public static implicit operator long(ErrorCode errorCode)
        {
            return errorCode.Code;
        }

        //Internet Issue
        public static long ConnectToInternetSuccess = 10000L;
        public static long ConnectToInternetFailed = 10001L;

        //LAN Issue
        public static long EnableLANFailed = 20000L;
        public static long CableNotPlugIn = 20001L;

        //WLan Issue
        public static long EnableWLANFailed = 30000L;
        public static long GetWLANPowerStateFailed = 30001L;
        public static long TurnOnWLANPowerFailed = 30002L;
        public static long ConnectToWLANNetworkFailed = 30003L;
        public static long TurnOnWLANSoftwareSwitchFailed = 30004L;

        //WWAN Issue
        public static long EnableWWANFailed = 40000L;
        public static long GetWWANPowerStateFailed = 40001L;
        public static long TurnOnWWANPowerFailed = 40002L;
        public static long WWANDeviceIsNotActived = 40003L;
        public static long ConnectToWWANNetworkFailed = 40004L;

        //System Issue
        public static long StartDHCPServiceFailed = 50000L;
        public static long RenewIPFailed = 50001L;
        public static long StartDNSServiceFailed = 50002L;
        public static long FlushDNSCacheFailed = 50003L;

    }
}

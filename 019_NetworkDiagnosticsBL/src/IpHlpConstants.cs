namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The IIpHlp Constants
    /// </summary>
    public class IpHlpConstants
    {

        #region constants

        /// <summary>
        /// MAX_ADAPTER_NAME
        /// </summary>
        public const int MAX_ADAPTER_NAME = 128;

        /// <summary>
        /// MAX_ADAPTER_NAME_LENGTH
        /// </summary>
        public const int MAX_ADAPTER_NAME_LENGTH = 256;

        /// <summary>
        /// MAX_ADAPTER_DESCRIPTION_LENGTH
        /// </summary>
        public const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;

        /// <summary>
        /// MAX_ADAPTER_ADDRESS_LENGTH
        /// </summary>
        public const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

        /// <summary>
        /// ERROR_BUFFER_OVERFLOW
        /// </summary>
        public const uint ERROR_BUFFER_OVERFLOW = 111;

        /// <summary>
        /// ERROR_SUCCESS
        /// </summary>
        public const int ERROR_SUCCESS = 0;

        /// <summary>
        /// NO_ERROR
        /// </summary>
        public const int NO_ERROR = 0;

        #endregion
    }
}

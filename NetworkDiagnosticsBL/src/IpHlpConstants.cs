/*
 * Constants used with native IP Helper calls: adapter name, description and address buffer
 * lengths, and the success and buffer-too-small return codes.
 */
using System;

namespace NetworkDiagnosticsBL
{
    public class IpHlpConstants
    {
        public const int MAX_ADAPTER_NAME = 128;
        public const int MAX_ADAPTER_NAME_LENGTH = 256;
        public const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        public const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        public const UInt32 ERROR_BUFFER_OVERFLOW = 111;
        public const int ERROR_SUCCESS = 0;
        public const int NO_ERROR = 0;
    }
}

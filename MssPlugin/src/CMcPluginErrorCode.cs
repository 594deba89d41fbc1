namespace MssPlugin
{
    /// <summary>
    /// This represents implementation specific return codes for functions.
    /// </summary>
    //[NameSpace] MssPlugin
    public class CMcPluginErrorCode
    {
        /// <summary>
        /// Other codes returned by Configure and SaveUserSetting are plain literals, not constants
        /// from this class.
        /// </summary>
        public const int SUCCESS = 0;
        public const int WINDOWS_ERROR = 1;
    }
}

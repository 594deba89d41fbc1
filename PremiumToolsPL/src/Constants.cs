/*
 * Holds the plugin name as a compile-time string constant.
 */
namespace PremiumToolsPL
{
    class Constants
    {
        #region ViewModel Names
        public const string PLUGIN_NAME = "PremiumTools";
        #endregion
   }
}

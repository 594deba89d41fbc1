using MiteVelToolkit.App;

namespace MiteVel.Utilities.VCUtilities.Password
{
    /// <summary>The passwords the suite signs in with to its servers, from its settings.</summary>
    public static class PasswordManager
    {
        /// <summary>
        /// The metrics upload's password: setting NetworkPassword of section "Metrics" in
        /// Configuration.xml beside the program; empty when it isn't set.
        /// </summary>
        public static string GetNetworkPassword()
        {
            return new ConfigManager().GetConfig("Metrics", "NetworkPassword", string.Empty);
        }
    }
}

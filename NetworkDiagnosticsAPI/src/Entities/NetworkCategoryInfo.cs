namespace NetworkDiagnosticsAPI.Entities
{
    public enum NetworkCategory
    {
        /// <summary>
        /// Explicit values keep the numbers stable when stored or sent, and Unknown is the zero
        /// default.
        /// </summary>
        Unknown = 0,
        Public = 1,
        Home = 2,
        Work = 3,
        Private = 4,
        /// <summary>
        /// The names the network page uses: a connection without a known category, the categories
        /// it tells apart, and no network at all.
        /// </summary>
        Invalid = Unknown,
        PublicNetwork = Public,
        PrivateNetwork = Private,
        StandaloneNetwork = 5
    }
    /// <summary>
    /// Store the Network Category for different network adapters
    /// </summary>
    public class NetworkCategoryInfo
    {
        public string ConnectionName { get; set; }
        public NetworkCategory Category { get; set; }
    }
}

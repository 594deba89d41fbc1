namespace NorlaLia.Core
{
    /// <summary>
    /// The name the shell's navigation asks the localization service under for titles; it falls
    /// back to the host's resources.
    /// </summary>
    internal static class Resources
    {
        public const string ResourceFileName = "NorlaLia";
    }
}

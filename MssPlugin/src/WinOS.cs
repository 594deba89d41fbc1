namespace MssPlugin
{
    /// <summary>
    /// Windows versions the plugin distinguishes between.
    /// </summary>
    internal enum WinOS
    {
        /// <summary>
        /// Configure picks data folder paths by these values; UnKnown leaves the paths unset.
        /// </summary>
        Windows95 = 0,
        Windows98 = 1,
        WindowsNT = 2,
        WindowsMe = 3,
        Windows4 = 4,
        Windows2000 = 5,
        WindowsXP = 6,
        Windows2003 = 7,
        Windows2008 = 8,
        WindowsVista = 9,
        Windows7 = 10,
        UnKnown = 11,
    }
}

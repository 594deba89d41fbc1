namespace MiteVelToolkit.Constants
{
    /// <summary>Names that the plug-ins share.</summary>
    public static class Constants
    {
        /// <summary>The resource set of Manage My Update's texts.</summary>
        public const string CONFIG_ManageMyUpdateResourceFile = "ManageMyUpdate";
    }
}

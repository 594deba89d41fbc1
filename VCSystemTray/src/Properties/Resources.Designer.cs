namespace VCSystemTray.Properties {
    /// <summary>
    ///   The tray's texts and icon (Resources.resx), looked up through its ResourceManager.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VCSystemTray.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   The tray's own icon, shown while no state is set.
        /// </summary>
        internal static System.Drawing.Icon _256 {
            get {
                return (System.Drawing.Icon)ResourceManager.GetObject("256");
            }
        }
    }
}

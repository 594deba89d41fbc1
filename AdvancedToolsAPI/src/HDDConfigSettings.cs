using MiteVelToolkit;

namespace AdvancedToolsAPI
{
    /// <summary>
    ///setting for hdd
    /// </summary>
    public class HDDConfigSettings
    {
        /// <summary>
        /// Both flags default to false until a caller sets them.
        /// </summary>
        bool showAdvancedDiagnostics;
        /// <summary>
        /// indicate whether present advanced diagnostics
        /// </summary>
        public bool ShowAdvancedDiagnostics
        {
            get { return showAdvancedDiagnostics; }
            set { showAdvancedDiagnostics = value; }
        }

        bool connectPayAsYouGo;
        /// <summary>
        /// whether the user connect the pay as you go 
        /// </summary>
        public bool ConnectPayAsYouGo
        {
            get { return connectPayAsYouGo; }
            set { connectPayAsYouGo = value; }
        }

        /// <summary>
        /// interface for comparing two object
        /// </summary>
        public bool Equals(HDDConfigSettings settings)
        {
            // A null argument throws NullReferenceException here; this overload is not
            // Object.Equals, so collections and GetHashCode still use reference equality.
            return settings.ShowAdvancedDiagnostics == this.ShowAdvancedDiagnostics
                && settings.ConnectPayAsYouGo == this.ConnectPayAsYouGo;
        }
    }
}

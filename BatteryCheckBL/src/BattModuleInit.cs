using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace BatteryCheckBL
{
    /// <summary>
    /// To create plug-in
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class BattModuleInit : IModuleInit
    {
        #region METHODS
        /// <summary>
        /// Gives the session attached to the physical console; its result is compared with the
        /// current process's session.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern UInt32 WTSGetActiveConsoleSessionId();
        #endregion
        #region IModuleInit Interface Implementation

        /// <summary>
        /// Initializes the module
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            // Collection is triggered only by a command line message, handled on the UI thread.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UIThread);
        }

        /// <summary>
        /// Gets the initialization state.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Optional Localization of UI elements in xaml with x:uid Attribute
        /// </summary>
        public void ConfigureLocalization()
        {
        }
        #endregion
        #region Private members
        /// <summary>
        /// Parse the command line
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // A new collector is created per matching flag, so nothing is held between runs.
            RsocDataCollect _rsocCollect;
            // Check each parameter
            foreach (var parameter in xme.CommandLineParameters)
            {
                // Flags match in any letter case, so "-RSOC" also triggers a save.
                string par = parameter.ToLowerInvariant();
                switch (par)
                {
                    case "-rsoc":
                        // check if we are in the same session
                        Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                        uint consoleSessId = WTSGetActiveConsoleSessionId();
                        // Only a process in the console session records a sample; other sessions
                        // skip the flag silently.
                        if (currentProcess.SessionId == consoleSessId)
                        {
                            _rsocCollect = new RsocDataCollect();
                            _rsocCollect.SaveRSOC();
                        }
                        break;
                }
            }
        }
        #endregion
    }
}

/*
 * Listens across modules for CrossPluginCommandXME messages and opens the modal About dialog for
 * the ABOUT_VC command. Initialize marks the module as ready and registers DisplayAboutDialog with
 * CrossModuleCommunication.
 */
using System;
using MiteVelToolkit.Plugins;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.PubSub;
using MiteVelToolkit.APIs;
using AboutPELVOVANHubPL.View;
using System.Windows;

namespace AboutPELVOVANHubPL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)] // Ensure the part is exported as a singleton part for the plugins catalog.
    class AboutPELVOVANHubPlugin : IModuleInit
    {

        [Import]
        private ISystemInfomation _si;
        private const string ABOUT_EVENT_TARGET = "aboutmitevel";

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(DisplayAboutDialog, DispatchThread.CurrentThread);
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }
        public void DisplayAboutDialog(object o)
        {
            // Messages whose Command is anything other than ABOUT_VC are ignored.
            if ((o as CrossPluginCommandXME).Command == "ABOUT_VC")
            {
                // Only the Console and Main host processes show the dialog; other hosts drop the
                // request.
                if (AppCore.HostProcess == VCHostProcess.Console || AppCore.HostProcess == VCHostProcess.Main)
                {
                    AboutPELVOVAN diag = new AboutPELVOVAN(_si);
                    // Owning the dialog to the main window keeps it in front of that window while
                    // it is modal.
                    diag.Owner = Application.Current.MainWindow;
                    diag.ShowDialog();
                }
            }
        }
    }
}

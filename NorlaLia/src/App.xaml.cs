using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using MiteVelToolkit.Localization;
using System.Windows.Media;
using MiteVelToolkit.WcfHelper;
using NorlaLia.Wcf;
using MiteVelToolkit.Styles;
using System.Runtime.InteropServices;

namespace NorlaLia
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public static EventWaitHandle _interProcessGlobalEvent = null;
        public static EventWaitHandle _interProcessLocalEvent = null;

        [DllImportAttribute("kernel32.dll", EntryPoint = "RegisterApplicationRestart")]
        protected static extern int RegisterApplicationRestart(string AppPath, uint RestartFlags);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Asks Windows to relaunch this executable after a crash or hang; the flags value 0x0b
            // is passed as given.
            RegisterApplicationRestart("NorlaLia.exe", 0x0b);

            // Load the fonts based off of the current localized culture.
            LocalizationSupport localizationSupport = new LocalizationSupport();

            // Each branch adds the same "fontFamily" key, so exactly one must run; Add throws if
            // the key already exists in resources.
            if (localizationSupport.GetCurrentCultureName().ToLowerInvariant().Equals("ja-jp"))
                Application.Current.Resources.Add("fontFamily", new FontFamily("Meiryo"));
            else if (localizationSupport.GetCurrentCultureName().ToLowerInvariant().Equals("zh-cn"))
                Application.Current.Resources.Add("fontFamily", new FontFamily("Microsoft YaHei"));
            else if (localizationSupport.GetCurrentCultureName().ToLowerInvariant().Equals("zh-tw"))
                Application.Current.Resources.Add("fontFamily", new FontFamily("微軟正黑體"));
            else if (localizationSupport.GetCurrentCultureName().ToLowerInvariant().Equals("ko-kr"))
                Application.Current.Resources.Add("fontFamily", new FontFamily("Malgun Gothic"));
            else if (localizationSupport.GetCurrentCultureName().ToLowerInvariant().Equals("th-th"))
                Application.Current.Resources.Add("fontFamily", new FontFamily("Leelawadee"));
            else
                // Else, assume that Segoe UI will be the safest, in that regard.
                Application.Current.Resources.Add("fontFamily", new FontFamily("Segoe UI"));

            // The application is only shut down explicitly.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // ShutdownMode must be set before the bootstrapper runs, so closing the first window
            // does not end the process.
            NorlaLiaBootstrapper bootstrapper = new NorlaLiaBootstrapper(e.Args);
            bootstrapper.Run();
        }
        
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.
            TabletDeviceCollection devices = System.Windows.Input.Tablet.TabletDevices;

            // With no tablet devices there is nothing to remove, so the private stylus logic is
            // never touched.
            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(System.Windows.Input.InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, null,
                    System.Windows.Input.InputManager.Current, null);

                // StylusLogic is read by reflection from a non-public member; if it comes back
                // null the devices are left alone.
                if (stylusLogic != null)
                {
                    // Get the type of the stylusLogic returned from the call to StylusLogic.
                    Type stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.
                    while (devices.Count > 0)
                    {
                        // Remove the first tablet device in the devices collection.
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                            stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }
    }
}

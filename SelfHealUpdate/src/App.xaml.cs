using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace SelfHealUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : Application
    {
        private static System.Uri _startupContentUri = null;
        public static string _regionFolderSelfHeal = string.Empty;
        public static MiteVel.Utilities.VCUtilities.VCCommonFunc _VCComm = null;
        public static int eixtCode = 0;

        private void App_Exit(object sender, ExitEventArgs e)
        {
            e.ApplicationExitCode = eixtCode;
        }
        /// <summary>
        /// Occurs when the application starts.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //  Create the startup window
            SelfHealUpdateBootstrapper bootstrapper = new SelfHealUpdateBootstrapper(e.Args);
            bootstrapper.Run();
        }

        private void GetCommandLine()
        {
            string[] myArgs = System.Environment.GetCommandLineArgs();
            string strCmdLine = string.Empty;
            if (myArgs.Length == 1)
                strCmdLine = myArgs[0];
            else if (myArgs.Length > 1)
                strCmdLine = myArgs[1];

            string[] splitArgs = strCmdLine.Split('+');

            if (splitArgs.Length < 2)
            {
                System.Environment.Exit(0);
            }

            if (string.IsNullOrEmpty(splitArgs[1]))
            {
                System.Environment.Exit(0);
                //  should never be here. 
                return;
            }
            _regionFolderSelfHeal = splitArgs[1];
        }


        public static Uri StartupContentUri
        {
            get
            {
                if (_startupContentUri == null)
                {
                    _startupContentUri = new Uri(_VCComm.LanguagePath + "\\startup_content.xml", UriKind.Absolute);
                }

                return _startupContentUri;
            }
        }

        public App()
        {
            this.Exit += new ExitEventHandler(App_Exit);
            GetCommandLine(); 
            string langFolderPath = MiteVel.Utilities.VCUtilities.VCPathManager.LangRegionFolderPath;
            StringBuilder sb = new StringBuilder();
            sb.Append(langFolderPath);
            sb.Append(_regionFolderSelfHeal); //regionFolder:en-US,fr-Fr,nl, etc.

            string culturefolder = string.Empty;
            if (_regionFolderSelfHeal.Split('\\').Length > 1)
            {
                culturefolder = _regionFolderSelfHeal.Split('\\')[1]; //culturefolder:US,FR, etc.
            }

            _VCComm = new MiteVel.Utilities.VCUtilities.VCCommonFunc(sb.ToString(), false);
            _VCComm.CultureFolder = culturefolder;
            _VCComm.RegionFolder = _regionFolderSelfHeal;

            MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance = _VCComm;
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
    }
}

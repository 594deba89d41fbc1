using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using ManageMySoftwareAPI;
using ManageMySoftwareAPI.CrossProcessCommunication;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.WcfHelper;

namespace ManageMySoftwareBL
{
    /// <summary>
    /// The administrative process's side of Manage My Software: it runs the installers and
    /// uninstallers of the software catalog with the rights they need. A call returns whether the
    /// work started; its result (the program's exit code is 0) comes later through the caller's
    /// OnFinishCallBack. Only programs the catalog names are run.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class SoftwareService : ISoftwareServiceContract
    {
        /// <summary>Installers run one at a time.</summary>
        private static readonly object _sync = new object();
        private readonly SoftwareInformationFactory _catalog = new SoftwareInformationFactory();
        private readonly LearnBL.SoftwareManager _paths = new LearnBL.SoftwareManager(null);

        /// <summary>
        /// Runs the item's uninstaller (it must be the program of the catalog's uninstall command);
        /// with bIsRestore, the item's original release is installed once it is removed.
        /// </summary>
        public bool LaunchProgram(string strUninstaller, string strUninsallParameter, string path, bool bWait, SoftwareItem softwareItem, bool bIsRestore)
        {
            string command = _catalog.GetsoftwareByReleaseID(softwareItem.ReleaseId).UninstallAppCommand;
            string arguments;
            if (string.IsNullOrEmpty(command) || !SamePath(strUninstaller, Uninstaller(_paths, command, null, out arguments))
                || (bIsRestore && Installer(softwareItem, true, out arguments) == null))
            {
                return false;
            }
            return Start(() => Run(strUninstaller, strUninsallParameter, path, bWait) && (!bIsRestore || Install(softwareItem, true)));
        }

        /// <summary>Installs the item's release, or its original one when the user restores it.</summary>
        public bool InstallSoftwareItem(SoftwareItem softwareItem, bool bRestoreClicked)
        {
            string arguments;
            return Installer(softwareItem, bRestoreClicked, out arguments) != null && Start(() => Install(softwareItem, bRestoreClicked));
        }

        public bool RestoreSoftwareItem(SoftwareItem softwareItem)
        {
            return InstallSoftwareItem(softwareItem, true);
        }

        /// <summary>
        /// The program of an uninstall command (a path, quoted or not, and its switches) and the
        /// arguments to run it with: the command's switches, else the given ones.
        /// </summary>
        internal static string Uninstaller(LearnBL.SoftwareManager paths, string command, string arguments, out string uninstallArguments)
        {
            uninstallArguments = command.Contains(" /") || command.Contains(" -") ? paths.GetParam(command) : arguments;
            return paths.GetValidAppPath(command);
        }

        /// <summary>
        /// The setup file of the release (PathToRelease\SetupFile) and its command line, or null
        /// when the catalog names none or it isn't there.
        /// </summary>
        private string Installer(SoftwareItem softwareItem, bool restore, out string arguments)
        {
            string releaseId = restore && !string.IsNullOrEmpty(softwareItem.OriginalReleaseId) ? softwareItem.OriginalReleaseId : softwareItem.ReleaseId;
            SoftwareInformation release = _catalog.GetsoftwareByReleaseID(releaseId);
            arguments = release.CommandLineArguments;
            if (string.IsNullOrEmpty(release.SetupFile))
            {
                return null;
            }
            string installer = Path.Combine(Environment.ExpandEnvironmentVariables(release.PathToRelease ?? string.Empty), release.SetupFile);
            return File.Exists(installer) ? installer : null;
        }

        private bool Install(SoftwareItem softwareItem, bool restore)
        {
            string arguments;
            string installer = Installer(softwareItem, restore, out arguments);
            return installer != null && Run(installer, arguments, Path.GetDirectoryName(installer), true);
        }

        private static bool Run(string program, string arguments, string folder, bool wait)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(program, arguments ?? string.Empty)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = folder ?? string.Empty
                }))
                {
                    if (!wait)
                    {
                        return true;
                    }
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool SamePath(string path, string other)
        {
            try
            {
                return string.Equals(Path.GetFullPath(path), Path.GetFullPath(other), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does the work on a thread of its own and reports its result to the caller: the client
        /// of this call, or, where the service is served in process, this process's manager.
        /// </summary>
        private static bool Start(Func<bool> work)
        {
            IManageMySoftwareCallBack callback = OperationContext.Current != null
                ? OperationContext.Current.GetCallbackChannel<IManageMySoftwareCallBack>()
                : AppCore.ApplicationService.GetInstanceOf<IManageMySoftwareCallBack>();
            new Thread(() =>
            {
                bool result;
                lock (_sync)
                {
                    result = work();
                }
                try
                {
                    if (callback != null)
                    {
                        callback.OnFinishCallBack(result);
                    }
                }
                catch (Exception)
                {
                    // The caller has gone.
                }
            }) { IsBackground = true }.Start();
            return true;
        }
    }

    /// <summary>Serves SoftwareService in the administrative process.</summary>
    public class SoftwareServiceHost : AbstractWcfHost<SoftwareService, ISoftwareServiceContract>
    {
    }

    /// <summary>The client of the administrative process's SoftwareService; its reports reach callback.</summary>
    public class SoftwareServiceProxy : DuplexClientBase<ISoftwareServiceContract>, ISoftwareServiceContract
    {
        public SoftwareServiceProxy(IManageMySoftwareCallBack callback)
            : base(new InstanceContext(callback), new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, SoftwareServiceHost.EndpointAddress())
        {
        }

        public bool LaunchProgram(string strUninstaller, string strUninsallParameter, string path, bool bWait, SoftwareItem softwareItem, bool bIsRestore)
        {
            return Channel.LaunchProgram(strUninstaller, strUninsallParameter, path, bWait, softwareItem, bIsRestore);
        }

        public bool InstallSoftwareItem(SoftwareItem softwareItem, bool bRestoreClicked)
        {
            return Channel.InstallSoftwareItem(softwareItem, bRestoreClicked);
        }

        public bool RestoreSoftwareItem(SoftwareItem softwareItem)
        {
            return Channel.RestoreSoftwareItem(softwareItem);
        }

        /// <summary>An open proxy; the administrative process may take up to 25 seconds to start its service.</summary>
        public static SoftwareServiceProxy Connect(IManageMySoftwareCallBack callback)
        {
            for (int i = 0; ; i++)
            {
                SoftwareServiceProxy proxy = new SoftwareServiceProxy(callback);
                try
                {
                    proxy.Open();
                    return proxy;
                }
                catch (Exception)
                {
                    proxy.Abort();
                    if (i == 50)
                    {
                        throw;
                    }
                    Thread.Sleep(500);
                }
            }
        }
    }
}

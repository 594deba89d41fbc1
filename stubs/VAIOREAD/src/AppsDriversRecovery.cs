// Stand-in for the recovery engine (VAIOREAD.AppsDriversRecovery), which reads the applications and
// drivers that came with the computer from its recovery partition or media and reinstalls them.
// Here the source is a folder, named by the environment variable RECOVERY_SOURCE, that holds Recovery.xml:
//   <Recovery OS="10.0" Bitness="64">
//     <Application Name="Photo Viewer" Description="Views photos." Setup="Apps\Photo\setup.exe" Arguments="/quiet" />
//     <Driver Name="Audio" Setup="Drivers\Audio\install.cmd" />
//   </Recovery>
// OS (major.minor, as Environment.OSVersion gives it) and Bitness are optional. Each installer's folder
// is copied to the temporary folder and the installer is run from there; a non-zero exit code fails it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace VAIOREAD
{
    public class AppsDriversRecovery : INotifyPropertyChanged, IDisposable
    {
        public const string SOURCE_VARIABLE = "RECOVERY_SOURCE";
        public const string IDF_NAME = "Recovery.xml";

        public delegate bool RecoveryMediaRequiredEventHandler(int discIndex);
        public delegate bool MismatchEventHandler(object sender, MismatchType type);
        public delegate void ShutdownBlockEventHandler(object sender, bool shutdownBlock);
        public delegate void AppDriverListReadyEventHandler(object sender, ListStatus listStatus);
        public delegate void InstallStatusEventHandler(object sender, InstallStatusEventArgs e);
        public delegate void InstallFinishedEventHandler(object sender, InstallFinishedEventArgs e);
        public delegate void SetupFailedEventHandler(object sender, SetupFailedEventArgs e);

        /// <summary>Asks for the recovery media; false gives up.</summary>
        public event RecoveryMediaRequiredEventHandler RecoveryMediaRequiredEvent;
        /// <summary>Asks whether to go on with a source made for another system; false gives up.</summary>
        public event MismatchEventHandler MismatchEvent;
        /// <summary>True while installers run, when Windows must not shut down; false after.</summary>
        public event ShutdownBlockEventHandler ShutdownBlockEvent;
        public event AppDriverListReadyEventHandler AppDriverListReadyEvent;
        public event InstallStatusEventHandler InstallStatusEvent;
        public event InstallFinishedEventHandler InstallFinishedEvent;
        public event SetupFailedEventHandler SetupFailedEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly string _shutdownReason;
        private string _source;
        private bool _listed;
        private bool _disposed;
        private double _progress;

        public AppsDriversRecovery(string shutdownReason)
        {
            _shutdownReason = shutdownReason;
            Applications = new List<ModuleView>();
            Drivers = new List<ModuleView>();
        }

        public List<ModuleView> Applications { get; private set; }
        public List<ModuleView> Drivers { get; private set; }

        /// <summary>Per cent of the selected modules installed.</summary>
        public double Progress
        {
            get { return _progress; }
            private set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        /// <summary>
        /// GotList once the list is read. The first call reads it on another thread and answers Pending:
        /// the media and mismatch questions are raised from there, and AppDriverListReadyEvent is raised
        /// on the caller's synchronization context (its UI thread), so the caller subscribes in time.
        /// </summary>
        public GotAppDriverList GetAppDriverList()
        {
            if (_listed)
                return GotAppDriverList.GotList;

            SynchronizationContext context = SynchronizationContext.Current;
            new Thread(() =>
            {
                ListStatus status = ReadList();
                SendOrPostCallback raise = state =>
                {
                    AppDriverListReadyEventHandler handler = AppDriverListReadyEvent;
                    if (!_disposed && handler != null)
                        handler(this, status);
                };
                if (context != null)
                    context.Post(raise, null);
                else
                    raise(null);
            }) { IsBackground = true }.Start();
            return GotAppDriverList.Pending;
        }

        private ListStatus ReadList()
        {
            string source = Environment.GetEnvironmentVariable(SOURCE_VARIABLE);
            if (string.IsNullOrEmpty(source))
            {
                Utility.Log(LoggingLevel.Error, "No recovery source: {0} is not set", SOURCE_VARIABLE);
                return ListStatus.NoDrive;
            }

            // The folder stands for the media: while it holds no list, the user is asked to insert it.
            string idfPath = Path.Combine(source, IDF_NAME);
            while (!File.Exists(idfPath))
            {
                if (!AskForMedia(1))
                    return ListStatus.Cancel;
            }

            try
            {
                XElement idf = XElement.Load(idfPath);
                MismatchType mismatch = Compare(idf);
                MismatchEventHandler handler = MismatchEvent;
                if (mismatch != MismatchType.None && handler != null && !handler(this, mismatch))
                    return ListStatus.Cancel;

                Applications = ReadModules(idf, "Application");
                Drivers = ReadModules(idf, "Driver");
            }
            catch (Exception ex)
            {
                Utility.Log(LoggingLevel.Error, "Reading {0} failed: {1}", idfPath, ex);
                return ListStatus.Error;
            }

            Utility.Log(LoggingLevel.Info, "{0} applications and {1} drivers in {2}", Applications.Count, Drivers.Count, source);
            _source = source;
            _listed = true;
            return ListStatus.Success;
        }

        private static MismatchType Compare(XElement idf)
        {
            string os = (string)idf.Attribute("OS");
            string bitness = (string)idf.Attribute("Bitness");
            bool osDiffers = os != null && os != Environment.OSVersion.Version.ToString(2);
            bool bitnessDiffers = bitness != null && bitness != (Environment.Is64BitOperatingSystem ? "64" : "32");

            if (osDiffers && bitnessDiffers)
                return MismatchType.Both;
            if (osDiffers)
                return MismatchType.OS;
            return bitnessDiffers ? MismatchType.Bitness : MismatchType.None;
        }

        private static List<ModuleView> ReadModules(XElement idf, string kind)
        {
            return idf.Elements(kind).Select(e => new ModuleView
            {
                Name = (string)e.Attribute("Name"),
                Description = (string)e.Attribute("Description"),
                Setup = (string)e.Attribute("Setup"),
                Arguments = (string)e.Attribute("Arguments") ?? string.Empty
            }).ToList();
        }

        private bool AskForMedia(int discIndex)
        {
            RecoveryMediaRequiredEventHandler handler = RecoveryMediaRequiredEvent;
            return handler != null && handler(discIndex);
        }

        /// <summary>Installs the selected applications and drivers on another thread; the events tell how it goes.</summary>
        public void Install(InstallFilter filter)
        {
            if (!_listed)
                throw new VRCException(VRCErrorCodes.INVALID_ARG, "The applications and drivers are not read yet");

            List<ModuleView> modules = Applications.Concat(Drivers).Where(m => m.IsSelected).ToList();
            new Thread(() => InstallModules(modules)).Start();
        }

        private void InstallModules(List<ModuleView> modules)
        {
            InstallStatus status = InstallStatus.SUCCEEDED;
            VRCException error = null;
            string work = Path.Combine(Path.GetTempPath(), "VAIOREAD");

            Utility.Log(LoggingLevel.Info, "Blocking shutdown: {0}", _shutdownReason);
            ShutdownBlockEvent?.Invoke(this, true);
            try
            {
                for (int i = 0; i < modules.Count && status != InstallStatus.CANCELED; i++)
                {
                    ModuleView module = modules[i];
                    string setup = Path.Combine(_source, module.Setup);
                    // The media may have been taken out since the list was read.
                    while (!File.Exists(setup) && status != InstallStatus.CANCELED)
                    {
                        if (!AskForMedia(1))
                            status = InstallStatus.CANCELED;
                    }
                    if (status == InstallStatus.CANCELED)
                        break;

                    InstallStatusEvent?.Invoke(this, new InstallStatusEventArgs(InstallAction.COPYING_FILES, module.Name));
                    string folder = Path.Combine(work, i.ToString());
                    CopyFolder(Path.GetDirectoryName(setup), folder);

                    InstallStatusEvent?.Invoke(this, new InstallStatusEventArgs(InstallAction.INSTALLING, module.Name));
                    if (!RunSetup(Path.Combine(folder, Path.GetFileName(setup)), module.Arguments))
                    {
                        status = InstallStatus.FAILED;
                        SetupFailedEvent?.Invoke(this, new SetupFailedEventArgs(module.Name));
                    }
                    Progress = 100.0 * (i + 1) / modules.Count;
                }
                if (status != InstallStatus.CANCELED)
                    InstallStatusEvent?.Invoke(this, new InstallStatusEventArgs(InstallAction.COMPLETED, null));
            }
            catch (Exception ex)
            {
                Utility.Log(LoggingLevel.Error, "Install failed: {0}", ex);
                status = InstallStatus.FAILED;
                error = ex as VRCException ?? new VRCException(VRCErrorCodes.SUBSYSTEM, ex.Message, ex);
            }
            finally
            {
                try
                {
                    if (Directory.Exists(work))
                        Directory.Delete(work, true);
                }
                catch (IOException)
                {
                }
                ShutdownBlockEvent?.Invoke(this, false);
            }
            InstallFinishedEvent?.Invoke(this, new InstallFinishedEventArgs(status, error));
        }

        private static void CopyFolder(string from, string to)
        {
            try
            {
                Directory.CreateDirectory(to);
                foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(to + dir.Substring(from.Length));
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                    File.Copy(file, to + file.Substring(from.Length), true);
            }
            catch (Exception ex)
            {
                throw new VRCException(VRCErrorCodes.COPY_FAILED, "Copying " + from + " failed", ex);
            }
        }

        private static bool RunSetup(string setup, string arguments)
        {
            try
            {
                var startInfo = new ProcessStartInfo(setup, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(setup) };
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    Utility.Log(LoggingLevel.Info, "{0} {1} exited with {2}", setup, arguments, process.ExitCode);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Utility.Log(LoggingLevel.Error, "{0} did not run: {1}", setup, ex.Message);
                return false;
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

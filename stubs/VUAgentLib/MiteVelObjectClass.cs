// Stand-in for the update agent's COM object (VUAgentLib.MiteVelObjectClass, the out-of-process
// update service). It works from an update list file that the setting VUAGENT_UPDATE_LIST (an
// environment variable) names; without it the agent counts as not installed and every call fails.
// The list file:
//
//   <VUAgent AutoUpdateInterval="7" SupportWebSite="..." OnlineHelp="..." ModelSupportPage="...">
//     <Update ID="U1" Kind="Update|NewSoftware|AutoUpdate"> the update's fields, as GetSoftwareUpdateInfo
//       hands them on: <Name/>, <Summary/>, <DownloadURL>http://127.0.0.1:port/...</DownloadURL>,
//       <FileSize/> (bytes), <InstallParameter/>, <Priority/>, ... </Update>
//     <Notification ID="N1">text</Notification>
//   </VUAgent>
//
// Beside the list the agent keeps its state: Settings.xml (its nine switches), Downloads\<ID>\ (the
// downloaded files) and History.xml (what it installed). An update is downloaded from its
// DownloadURL, resuming a partial file when asked, and installed by running the downloaded file
// with its InstallParameter: exit code 0 is success. Updates installed successfully are no longer
// offered. Download and install run in the background, one job at a time, and report through the
// event interface (_IMiteVelObjectEvents, by DispId) of the sinks advised on its connection point.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Xml.Linq;

namespace VUAgentLib
{
    public class MiteVelObjectClass : MiteVelObject, IConnectionPointContainer
    {
        public const string UPDATE_LIST_SETTING = "VUAGENT_UPDATE_LIST";

        private const int S_OK = 0;
        private const int S_VU_UPDATEBUSY = 0x4020E;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        /// <summary>The event interface's IID (_IMiteVelObjectEvents).</summary>
        private static readonly Guid EventsId = new Guid("0bb9ad71-8e8b-4230-9d36-207e43ef1d52");

        /// <summary>The switches' values until they are set: automatic install, self update and the notices on.</summary>
        private static readonly bool[] DefaultSettings = { true, false, true, true, true, false, true, false, true };

        /// <summary>The agent runs one download or install at a time, whichever object started it.</summary>
        private static volatile bool _running;
        private static volatile bool _abort;
        private static List<string> _interruptedDownload;

        private readonly EventConnectionPoint _connectionPoint;

        public MiteVelObjectClass()
        {
            _connectionPoint = new EventConnectionPoint(this);
        }

        #region Update list
        public int CheckForSoftwareUpdates(bool vauOnly, bool forceRefresh, out int info, out string updateModuleIDs, out string newSoftwareIDs, out string notificationIDs)
        {
            info = 0;
            updateModuleIDs = newSoftwareIDs = notificationIDs = string.Empty;
            XElement list = LoadList();
            if (list == null)
            {
                return E_FAIL;
            }

            HashSet<string> installed = new HashSet<string>(LoadHistory().Elements("Update")
                .Where(u => (string)u.Element("Result") == "0").Select(u => (string)u.Element("ID")));
            Func<string, string> ids = kind => string.Join(",", list.Elements("Update")
                .Where(u => (string)u.Attribute("Kind") == kind && !installed.Contains((string)u.Attribute("ID")))
                .Select(u => (string)u.Attribute("ID")));

            if (vauOnly)
            {
                updateModuleIDs = ids("AutoUpdate");
                info = updateModuleIDs.Length > 0 ? 8 : 0;
                return S_OK;
            }

            updateModuleIDs = ids("Update");
            newSoftwareIDs = ids("NewSoftware");
            notificationIDs = string.Join(",", list.Elements("Notification").Select(n => (string)n.Attribute("ID")));
            info = (notificationIDs.Length > 0 ? 1 : 0) | (updateModuleIDs.Length > 0 ? 2 : 0) | (newSoftwareIDs.Length > 0 ? 4 : 0);
            return S_OK;
        }

        public int GetSoftwareUpdateInfo(string updateID, string langRegion, out string info)
        {
            XElement update = FindUpdate(updateID);
            info = update != null ? update.ToString() : string.Empty;
            return update != null ? S_OK : E_INVALIDARG;
        }

        public int GetNotificationInfo(string notificationID, string langRegion, out string info)
        {
            XElement list = LoadList();
            XElement notification = list == null ? null : list.Elements("Notification").FirstOrDefault(n => (string)n.Attribute("ID") == notificationID);
            info = notification != null ? notification.Value : string.Empty;
            return notification != null ? S_OK : E_INVALIDARG;
        }

        public int GetAutoUpdateInterval(out int days)
        {
            XElement list = LoadList();
            days = list != null ? ((int?)list.Attribute("AutoUpdateInterval") ?? 7) : 0;
            return list != null ? S_OK : E_FAIL;
        }

        public int GetSupportWebSiteURL(out string supportWebSiteURL, out string onlineHelpURL, out string modelSupportPageURL)
        {
            XElement list = LoadList();
            supportWebSiteURL = list != null ? (string)list.Attribute("SupportWebSite") : null;
            onlineHelpURL = list != null ? (string)list.Attribute("OnlineHelp") : null;
            modelSupportPageURL = list != null ? (string)list.Attribute("ModelSupportPage") : null;
            return list != null ? S_OK : E_FAIL;
        }

        public int OpenManualUpdateDirectory(string updateID, out string directory)
        {
            directory = string.Empty;
            if (FindUpdate(updateID) == null)
            {
                return E_INVALIDARG;
            }
            directory = Directory.CreateDirectory(Path.Combine(AgentFolder, "Downloads", updateID)).FullName;
            return S_OK;
        }
        #endregion

        #region Download and install
        public int DownloadSoftwareUpdates(string updateIDs, bool resume, int updateMethod)
        {
            List<string> ids = SplitIDs(updateIDs);
            return StartJob(() =>
            {
                _interruptedDownload = ids;
                bool first = true;
                foreach (string id in ids)
                {
                    Fire(first ? 1 : 3, id);
                    first = false;
                    if (!Download(id, resume))
                    {
                        if (_abort)
                        {
                            return;
                        }
                        Fire(8, id);
                    }
                }
                _interruptedDownload = null;
                _running = false;
                Fire(4);
            });
        }

        public int InstallUpdates(string updateIDs, int updateMethod)
        {
            List<string> ids = SplitIDs(updateIDs);
            return StartJob(() =>
            {
                string succeeded = string.Empty;
                string failed = string.Empty;
                bool first = true;
                foreach (string id in ids)
                {
                    if (_abort)
                    {
                        break;
                    }
                    Fire(first ? 5 : 6, id);
                    first = false;
                    int exitCode = Install(id);
                    AddHistory(FindUpdate(id), id, updateMethod == 1 ? "0" : "1", exitCode);
                    if (exitCode == 0)
                    {
                        succeeded += id + ",";
                    }
                    else
                    {
                        failed += id + ",";
                    }
                }
                _running = false;
                Fire(13, succeeded, failed);
            });
        }

        public int AbortSoftwareUpdates()
        {
            _abort = true;
            return S_OK;
        }

        public int CheckForUpdateIsRunning(out bool running)
        {
            running = _running;
            return S_OK;
        }

        /// <summary>resume is true when one of the updates has a partial download.</summary>
        public int CheckForResumeBrokenDownload(string updateIDs, out bool resume)
        {
            resume = SplitIDs(updateIDs).Any(id =>
            {
                XElement update = FindUpdate(id);
                string file = update != null ? DownloadFile(id, (string)update.Element("DownloadURL")) : null;
                return file != null && File.Exists(file) && new FileInfo(file).Length < ((long?)update.Element("FileSize") ?? long.MaxValue);
            });
            return S_OK;
        }

        /// <summary>Continues, from where it stopped, a download that a suspend or an abort broke off.</summary>
        public int ContinueProcessingAfterSuspend()
        {
            List<string> ids = _interruptedDownload;
            return ids != null ? DownloadSoftwareUpdates(string.Join(",", ids), true, 0) : S_OK;
        }

        /// <summary>The machine went to its battery: the running job stops.</summary>
        public int PowerStateChangeingToDC(bool installFailed)
        {
            return AbortSoftwareUpdates();
        }

        /// <summary>Records in the history that the automatic download of these updates did not run.</summary>
        public int VAUDownloadFailed(int reason, string updateIDs)
        {
            foreach (string id in SplitIDs(updateIDs))
            {
                AddHistory(FindUpdate(id), id, "2", reason);
            }
            return S_OK;
        }

        /// <summary>
        /// Runs the work in the background; the agent counts as running until the work's last
        /// event, so that its handler may start the next job.
        /// </summary>
        private int StartJob(ThreadStart work)
        {
            if (LoadList() == null)
            {
                return E_FAIL;
            }
            lock (typeof(MiteVelObjectClass))
            {
                if (_running)
                {
                    return S_VU_UPDATEBUSY;
                }
                _running = true;
                _abort = false;
            }
            new Thread(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    _running = false;
                }
            }) { IsBackground = true }.Start();
            return S_OK;
        }

        private bool Download(string id, bool resume)
        {
            try
            {
                XElement update = FindUpdate(id);
                string url = (string)update.Element("DownloadURL");
                string file = DownloadFile(id, url);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                long offset = resume && File.Exists(file) ? new FileInfo(file).Length : 0;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (offset > 0)
                {
                    request.AddRange(offset);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(file, response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (_abort)
                        {
                            return false;
                        }
                        output.Write(buffer, 0, read);
                        Fire(2, id, (ulong)output.Position);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Runs the downloaded file; its exit code, or -1 when it could not run.</summary>
        private int Install(string id)
        {
            try
            {
                XElement update = FindUpdate(id);
                string file = DownloadFile(id, (string)update.Element("DownloadURL"));
                ProcessStartInfo start = new ProcessStartInfo(file, (string)update.Element("InstallParameter") ?? string.Empty)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(file)
                };
                using (Process installer = Process.Start(start))
                {
                    installer.WaitForExit();
                    if (installer.ExitCode == 0)
                    {
                        Directory.Delete(Path.GetDirectoryName(file), true);
                    }
                    return installer.ExitCode;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
        #endregion

        #region Settings and history
        public int GetUpdateSetting(int settingType, out bool value)
        {
            value = false;
            if (LoadList() == null || settingType < 0 || settingType >= DefaultSettings.Length)
            {
                return LoadList() == null ? E_FAIL : E_INVALIDARG;
            }
            value = ReadSettings()[settingType];
            return S_OK;
        }

        public void SetUpdateSetting(int settingType, bool value)
        {
            if (LoadList() != null && settingType >= 0 && settingType < DefaultSettings.Length)
            {
                bool[] settings = ReadSettings();
                settings[settingType] = value;
                new XElement("Settings", settings.Select((v, i) => new XElement("Setting", new XAttribute("Index", i), new XAttribute("Value", v))))
                    .Save(Path.Combine(AgentFolder, "Settings.xml"));
            }
        }

        public int RestoreAllSettingDefaulValue()
        {
            if (LoadList() == null)
            {
                return E_FAIL;
            }
            File.Delete(Path.Combine(AgentFolder, "Settings.xml"));
            return S_OK;
        }

        /// <summary>History.xml: one Update element per installed (or refused) update.</summary>
        public void GetUpdateHistory(out string history)
        {
            history = LoadHistory().ToString();
        }

        private bool[] ReadSettings()
        {
            bool[] settings = (bool[])DefaultSettings.Clone();
            string file = Path.Combine(AgentFolder, "Settings.xml");
            if (File.Exists(file))
            {
                foreach (XElement setting in XElement.Load(file).Elements("Setting"))
                {
                    settings[(int)setting.Attribute("Index")] = (bool)setting.Attribute("Value");
                }
            }
            return settings;
        }

        private XElement LoadHistory()
        {
            string file = AgentFolder == null ? null : Path.Combine(AgentFolder, "History.xml");
            return file != null && File.Exists(file) ? XElement.Load(file) : new XElement("History");
        }

        /// <summary>Method: 0 automatic, 1 manual, 2 automatic download refused; Result 0 is success.</summary>
        private void AddHistory(XElement update, string id, string method, int errorCode)
        {
            lock (typeof(MiteVelObjectClass))
            {
                XElement history = LoadHistory();
                history.Add(new XElement("Update",
                    new XElement("ID", id),
                    new XElement("Name", update != null ? (string)update.Element("Name") : id),
                    new XElement("URL", update != null ? (string)update.Element("DetailURL") : null),
                    new XElement("Summary", update != null ? (string)update.Element("Summary") : null),
                    new XElement("Method", method),
                    new XElement("Result", errorCode == 0 ? "0" : "1"),
                    new XElement("Group", update != null && (string)update.Attribute("Kind") == "NewSoftware" ? "new" : "update"),
                    new XElement("Priority", update != null ? (string)update.Element("Priority") : null),
                    new XElement("ErrorCode", errorCode),
                    new XElement("UpdateTime", DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture))));
                history.Save(Path.Combine(AgentFolder, "History.xml"));
            }
        }
        #endregion

        #region Helpers
        private static string ListFile
        {
            get { return Environment.GetEnvironmentVariable(UPDATE_LIST_SETTING); }
        }

        private static string AgentFolder
        {
            get { return string.IsNullOrEmpty(ListFile) ? null : Path.GetDirectoryName(Path.GetFullPath(ListFile)); }
        }

        private static XElement LoadList()
        {
            try
            {
                return string.IsNullOrEmpty(ListFile) ? null : XElement.Load(ListFile);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XElement FindUpdate(string updateID)
        {
            XElement list = LoadList();
            return list == null ? null : list.Elements("Update").FirstOrDefault(u => (string)u.Attribute("ID") == updateID);
        }

        /// <summary>Downloads\&lt;ID&gt;\ and the last segment of the download URL.</summary>
        private static string DownloadFile(string updateID, string url)
        {
            return Path.Combine(AgentFolder, "Downloads", updateID, Uri.UnescapeDataString(new Uri(url).Segments.Last()));
        }

        private static List<string> SplitIDs(string updateIDs)
        {
            return (updateIDs ?? string.Empty).Split(',').Where(id => id.Length > 0).ToList();
        }

        /// <summary>Calls the member with this DispId of every advised sink's event interface.</summary>
        private void Fire(int dispId, params object[] args)
        {
            foreach (object sink in _connectionPoint.Sinks)
            {
                MethodInfo method = sink.GetType().GetInterfaces().Where(i => i.GUID == EventsId).SelectMany(i => i.GetMethods())
                    .FirstOrDefault(m => m.GetCustomAttributes(typeof(DispIdAttribute), false).Cast<DispIdAttribute>().Any(d => d.Value == dispId));
                try
                {
                    if (method != null)
                    {
                        method.Invoke(sink, args);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Connection point
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != EventsId)
            {
                throw new COMException("No connection point for this interface.", unchecked((int)0x80040200));
            }
            ppCP = _connectionPoint;
        }

        /// <summary>Where the sinks of the agent's events are advised.</summary>
        private class EventConnectionPoint : IConnectionPoint
        {
            private readonly MiteVelObjectClass _owner;
            private readonly Dictionary<int, object> _sinks = new Dictionary<int, object>();
            private int _nextCookie = 1;

            public EventConnectionPoint(MiteVelObjectClass owner)
            {
                _owner = owner;
            }

            public object[] Sinks
            {
                get { lock (_sinks) { return _sinks.Values.ToArray(); } }
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = EventsId;
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                ppCPC = _owner;
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                lock (_sinks)
                {
                    pdwCookie = _nextCookie++;
                    _sinks.Add(pdwCookie, pUnkSink);
                }
            }

            public void Unadvise(int dwCookie)
            {
                lock (_sinks)
                {
                    if (!_sinks.Remove(dwCookie))
                    {
                        throw new COMException("Not advised.", unchecked((int)0x80040200));
                    }
                }
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }
        }
        #endregion
    }
}

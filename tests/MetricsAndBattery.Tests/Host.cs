/*
 * Provides shared test scaffolding: a plug-in host started through the updater's harness, a base
 * class that gives each test a fresh ProgramData folder, registry values and Configuration.xml,
 * and a loopback HTTP server that receives metrics uploads. Test classes derive from MachineTest
 * and open a Host for the plug-ins under test in a using block. Afterwards they inspect the report
 * folder and UploadServer.Files. The ProgramData variable, the HKLM keys, the Configuration.xml
 * beside the binaries and the static server are all process-wide, so the assembly turns off
 * parallel test execution.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetricsAndBattery.Tests
{
    /// <summary>The plug-in host as the given program starts it, with the named BL plug-ins.</summary>
    internal class Host : VCAppHarness, IDisposable
    {
        /// <summary>
        /// Assigned before Run in the constructor, so BeforePluginInitialization already has the
        /// value when the harness calls it.
        /// </summary>
        private readonly VCHostProcess _process;

        public Host(VCHostProcess process, params string[] plugins)
        {
            _process = process;
            // Plug-ins load from the test binaries' folder, and each name passed in is added as a
            // BL-aspect plug-in.
            var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "MetricsAndBattery.log" };
            foreach (string plugin in plugins)
            {
                startInfo.Plugins.Add(new SimplePluginDefinition(plugin, Aspect.BL));
            }
            // Tests resolve services right after constructing a Host, relying on Run to have
            // started the host and initialized its plug-ins.
            Run(startInfo);
        }

        public void Dispose()
        {
            // Shutdown ends the host when the using block closes; the rescue test does all its
            // work through this start-and-stop cycle.
            Shutdown();
        }

        protected override void BeforePluginInitialization()
        {
            // Runs before any plug-in initializes, so plug-ins see the process type the test
            // chose, such as agent or VCGUIConsole.
            AppCore.HostProcess = _process;
        }
    }

    /// <summary>
    /// A machine of its own for each test: %ProgramData% in a new folder, the improvement program's
    /// opt-in given, Configuration.xml beside the program pointing the metrics server at the local
    /// one (with a key for what the suite encrypts itself).
    /// </summary>
    public abstract class MachineTest : IDisposable
    {
        /// <summary>
        /// Static, so one listener on one port serves the whole run. Its Files list keeps growing
        /// across tests, which is why tests compare counts taken before and after an upload.
        /// </summary>
        internal static readonly UploadServer Server = new UploadServer();
        /// <summary>
        /// A new GUID-named temporary folder is created for each test instance, because xUnit
        /// constructs the class again for every test.
        /// </summary>
        protected readonly string ProgramData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected MachineTest()
        {
            // Set before any folder is created, so the program-data paths created below land
            // inside this test's own folder.
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
            Directory.CreateDirectory(VCPathManager.VCProgramDataPath);
            // Removes keys left by an earlier test; passing false means a missing key raises no
            // error.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Sony Corporation", false);
            // Cleared so the next Host builds a new service container instead of reusing the
            // previous test's.
            AppCore.ApplicationService = null;
            // Rewritten for every test, which undoes SetServerStatus or a deletion by an earlier
            // test.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml"),
                "<Configuration><Metrics><UploadUrl value=\"" + Server.Url + "\"/></Metrics><Aes><Key value=\""
                + Convert.ToBase64String(new byte[32]) + "\"/></Aes></Configuration>");
            // Tests start opted in and with an accepting server reply; individual tests change
            // either to cover refusals.
            SetOptIn(1);
            Server.Reply = "1";
        }

        /// <summary>Where the telemetry store and the collector keep the reports to upload.</summary>
        protected string Reports
        {
            get { return Path.Combine(VCPathManager.IntelDataFolderPath, "UpldReports"); }
        }

        /// <summary>The telemetry store's file of the day for the application.</summary>
        protected string Stored(string application)
        {
            // The file name is the application name, an underscore, today's date as yyyyMMdd and
            // .log. Empty text is returned when nothing was logged, so callers can assert without
            // checking existence.
            string file = Path.Combine(Reports, application + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        protected static void SetOptIn(int collectData)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Improvement"))
            {
                // Stored as a DWORD, 1 for opted in and 0 for opted out.
                key.SetValue("CollectData", collectData, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            // The recursive delete removes everything the test wrote under its ProgramData folder.
            Directory.Delete(ProgramData, true);
        }
    }

    /// <summary>
    /// The metrics server on 127.0.0.1: takes the multipart POST of one file (field "fname") and
    /// answers &lt;RESPONSE STATUSCODE="Reply"/&gt;.
    /// </summary>
    internal class UploadServer
    {
        /// <summary>
        /// Read by the serving thread for each request, so a change a test makes applies to the
        /// next upload.
        /// </summary>
        public string Reply = "1";
        public readonly System.Collections.Generic.List<Tuple<string, byte[]>> Files = new System.Collections.Generic.List<Tuple<string, byte[]>>();
        public readonly string Url;
        private readonly HttpListener _listener = new HttpListener();

        public UploadServer()
        {
            // Port 0 lets the OS choose a free loopback port. The probe is stopped so that
            // HttpListener can bind the same port number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/perl/vcupload.pl";
            // The prefix covers the whole port, so a request to /perl/vcupload.pl or any other
            // path reaches Serve.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            // A background thread, so its endless loop does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            // Latin-1 maps each byte to exactly one char and back, so the gzip bytes pass through
            // the string slicing unchanged.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            while (true)
            {
                HttpListenerContext context = _listener.GetContext();
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                string text = latin1.GetString(body.ToArray());
                // Adding 10 skips the ten characters of filename=" and lands on the first
                // character of the name.
                int name = text.IndexOf("filename=\"") + 10;
                // The file's bytes begin after the blank line that ends the part headers. They run
                // to the last CRLF before a boundary marker, which is the closing one.
                int start = text.IndexOf("\r\n\r\n", name) + 4;
                int end = text.LastIndexOf("\r\n--");
                // Locked because tests read Files from their own thread while this one adds to it.
                lock (Files)
                {
                    Files.Add(Tuple.Create(text.Substring(name, text.IndexOf('"', name) - name), latin1.GetBytes(text.Substring(start, end - start))));
                }
                byte[] reply = Encoding.UTF8.GetBytes("<RESPONSE STATUSCODE=\"" + Reply + "\"/>");
                // Turning off KeepAlive and setting an explicit length give the client a complete
                // response on a closed connection.
                context.Response.KeepAlive = false;
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        /// <summary>An uploaded file's text: gzip of each character as a 4-byte integer.</summary>
        public static string Unzip(byte[] zip)
        {
            var data = new MemoryStream();
            using (var gzip = new System.IO.Compression.GZipStream(new MemoryStream(zip), System.IO.Compression.CompressionMode.Decompress))
            {
                gzip.CopyTo(data);
            }
            byte[] bytes = data.ToArray();
            // Every 4 bytes become one char through BitConverter.ToInt32, which uses the machine's
            // byte order. Any trailing bytes short of 4 are ignored by the integer division.
            return new string(Enumerable.Range(0, bytes.Length / 4).Select(i => (char)BitConverter.ToInt32(bytes, 4 * i)).ToArray());
        }
    }
}

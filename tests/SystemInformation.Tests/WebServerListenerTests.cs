using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VCWebServer.ViewModel;
using Xunit;

namespace SystemInformation.Tests
{
    /// <summary>The web server as its window starts it: the listeners named in its configuration file.</summary>
    public class WebServerListenerTests : IDisposable
    {
        private readonly string _programData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _dataFolder;
        private readonly string _site;
        private MainWindowViewModel _server;

        public WebServerListenerTests()
        {
            _dataFolder = Path.Combine(_programData, "Sony Corporation", "PELVOVAN Care");
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable("ProgramData", _programData);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _site = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
        }

        public void Dispose()
        {
            if (_server != null)
            {
                _server.StopWebServer();
            }
            Environment.SetEnvironmentVariable("ProgramData", null);
            Directory.Delete(_programData, true);
        }

        private void Start(string configuration)
        {
            File.WriteAllText(Path.Combine(_dataFolder, "HttpListenerConfiguration.xml"), configuration);
            _server = new MainWindowViewModel();
            _server.StartWebServer();
        }

        private static string Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 5000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void EveryListenerOfAConfigurationWrittenOnOneLineAnswers()
        {
            Start("<HttpListener><SystemInfo Url=\"" + _site + "sysinfo/\" /><CheckState Url=\"" + _site + "checkstate/\" />"
                + "<LaunchVCD Url=\"" + _site + "launch/\" /></HttpListener>");

            Assert.Equal("0", Get(_site + "checkstate/"));
            Assert.Equal("PELVOVAN Care Desktop has been started.", Get(_site + "launch/"));
        }

        [Fact]
        public void ASystemInformationFileThatDoesNotParseIsAnsweredAndTheListenerStaysUp()
        {
            Start("<HttpListener>\n  <SystemInfo Url=\"" + _site + "sysinfo/\" />\n</HttpListener>\n");
            string systemInfoFolder = Path.Combine(_dataFolder, "Localsite", "SystemInfo");
            Directory.CreateDirectory(systemInfoFolder);
            File.WriteAllText(Path.Combine(systemInfoFolder, "SystemInformation.xml"), "<SystemInformation><MiteVel>");

            Assert.Equal("System Info is not available now.", Get(_site + "sysinfo/"));
            Assert.Equal("System Info is not available now.", Get(_site + "sysinfo/"));
        }
    }
}

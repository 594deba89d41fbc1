/*
 * Tests the hot-topics message feature: the feed download, the view models that show it, the
 * tray's recheck command and the notification settings page. The constructor starts an
 * HttpListener on a free loopback port and serves _served from a background thread, recording the
 * path asked for. It writes a Configuration.xml with an AES key and a feed URL pointing at that
 * server, gives ProgramData a fresh temp folder, and composes the toolkit and message assemblies.
 * The model name comes through a RealProxy. Each test sets the culture folder, which picks the
 * region and language of the topics, and checks what the business layer and the view models
 * return.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using MessageBL;
using MessagePL.ViewModel;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.HighPrivilegeCommonFunc;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using Xunit;

namespace Tray.Tests
{
    public class MessageTests : IDisposable
    {
        /// <summary>
        /// Item 1 has a US region and a CA region, with CA in English and French; item 2 has only
        /// Canadian English. Only the US entry carries an icon, description and URL. The title's
        /// &amp;amp;amp; parses as XML to &amp;amp;, which the page must show as "Battery &amp;
        /// care".
        /// </summary>
        private const string Feed =
            "<feed><hottopics>" +
            "<item id=\"1\" datepost=\"2024-05-01\" priority=\"1\"><iconurl>http://127.0.0.1/1.png</iconurl>" +
            "<region id=\"US\"><language id=\"EN\"><title>Battery &amp;amp; care</title><description>Keep it cool</description><url>http://127.0.0.1/us</url></language></region>" +
            "<region id=\"CA\"><language id=\"EN\"><title>Care (Canada)</title></language><language id=\"FR\"><title>Entretien</title></language></region></item>" +
            "<item id=\"2\" datepost=\"2024-06-01\" priority=\"2\"><region id=\"CA\"><language id=\"EN\"><title>Only in English</title></language></region></item>" +
            "</hottopics></feed>";

        /// <summary>The machine's facts come from WMI through the agent: here only the model is known.</summary>
        private class ModelOnly : RealProxy
        {
            /// <summary>
            /// Proxies IHighPrivilegeCommonFunc, so the transparent proxy can be cast to that
            /// interface.
            /// </summary>
            public ModelOnly() : base(typeof(IHighPrivilegeCommonFunc)) { }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // Any other member throws, so a test fails loudly if the code asks the agent for
                // more than the model name.
                if (call.MethodName != "GetModelName") throw new NotSupportedException(call.MethodName);
                // The return value is true and the single out argument is "VPC-TEST", so
                // GetModelName reports success with that name.
                return new ReturnMessage(true, new object[] { "VPC-TEST" }, 1, call.LogicalCallContext, call);
            }
        }

        private readonly HttpListener _server = new HttpListener();
        private readonly CompositionContainer _container;
        private readonly string _config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");
        /// <summary>
        /// A test replaces this to change what the next request receives; Serve reads it again for
        /// each request.
        /// </summary>
        private string _served = Feed;
        /// <summary>
        /// Path and query of the latest request, for example "/hottopic-feed?mdl=VPC-TEST".
        /// </summary>
        private string _asked;

        public MessageTests()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _server.Start();
            // A background thread, so it never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            // The feed URL ends in "mdl=", and the model name is appended to it when the feed is
            // requested.
            File.WriteAllText(_config, "<Configuration><Aes><Key value=\"" + Convert.ToBase64String(new byte[32]) + "\"/></Aes>" +
                "<Message><HotTopicsUrl value=\"http://127.0.0.1:" + port + "/hottopic-feed?mdl=\"/></Message></Configuration>");
            // A new ProgramData per instance keeps one test's downloads and settings from
            // another's.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            _container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(AppCore).Assembly), new AssemblyCatalog(typeof(HotTopics).Assembly),
                new TypeCatalog(typeof(MessageViewModel))), true);
            // Added as an exported value, so parts that import IHighPrivilegeCommonFunc receive
            // the proxy.
            _container.ComposeExportedValue((IHighPrivilegeCommonFunc)new ModelOnly().GetTransparentProxy());
            AppCore.ApplicationService = new ContainerApplicationService(_container);
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which ends the Serve loop.
            _server.Close();
            File.Delete(_config);
            // The culture is process-wide, so each test sets it and Dispose clears it.
            VCCommonFunc.Instance.CultureFolder = null;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request arrives; every request gets the whole current _served
                    // text as UTF-8, and then the response is closed.
                    HttpListenerContext context = _server.GetContext();
                    _asked = context.Request.Url.PathAndQuery;
                    byte[] body = Encoding.UTF8.GetBytes(_served);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The server is closed.
            }
        }

        [Fact]
        public void ThePagesShowTheHotTopicsOfThisModelInTheUsersRegionAndLanguage()
        {
            VCCommonFunc.Instance.CultureFolder = "en-US";
            var loaded = new ManualResetEvent(false);
            var viewModel = AppCore.ApplicationService.GetInstanceOf<MessageViewModel>();
            ((INotifyPropertyChanged)viewModel).PropertyChanged += (sender, e) => { if (e.PropertyName == "Messages") loaded.Set(); };

            // Messages may change before the handler is attached, so a list that is already filled
            // also passes.
            Assert.True(loaded.WaitOne(10000) || viewModel.Messages.Length > 0);
            Assert.Equal("/hottopic-feed?mdl=VPC-TEST", _asked);
            // For en-US only item 1 has a US region, so there is exactly one message.
            TopicMessage message = viewModel.Messages.Single();
            Assert.Equal(new[] { "1", "2024-05-01", "1", "http://127.0.0.1/1.png", "Battery & care", "Keep it cool", "http://127.0.0.1/us" },
                new[] { message.ID, message.DatePost, message.Priority, message.IconURL, message.Title, message.Desciption, message.URL });
            Assert.False(viewModel.HasNoMessages);
            // The download is kept encrypted only while it is read.
            Assert.False(File.Exists(VCPathManager.hottopicsFilePath));
        }

        [Fact]
        public void TheTraysHourlyCheckReadsTheFeedAgainAndThePagesShowWhatItRead()
        {
            VCCommonFunc.Instance.CultureFolder = "en-US";
            // Initializes the modules the container exports, which the published command below
            // relies on to start a new check.
            _container.GetExportedValue<ModuleInitializer>().Initialize(_container.GetExports<IModuleInit>().ToList());
            var viewModel = AppCore.ApplicationService.GetInstanceOf<MessageViewModel>();
            // Waits up to ten seconds for the first load.
            for (int i = 0; i < 100 && viewModel.Messages.Length == 0; i++) Thread.Sleep(100);

            // Inserts item 3, with a US English title, ahead of item 2, so an en-US user now sees
            // two topics.
            _served = Feed.Replace("<item id=\"2\"", "<item id=\"3\"><region id=\"US\"><language id=\"EN\"><title>New</title></language></region></item><item id=\"2\"");
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-autocheckmessage" } });
            for (int i = 0; i < 100 && viewModel.Messages.Length < 2; i++) Thread.Sleep(100);
            // Topics keep the feed's order: item 1, then item 3.
            Assert.Equal(new[] { "Battery & care", "New" }, viewModel.Messages.Select(m => m.Title));
        }

        [Fact]
        public void ALanguageMissingInTheRegionFallsBackToEnglishAndABadFeedOrNoKeyGivesNoTopics()
        {
            // For fr-CA both items have a CA region; item 1 has French, and item 2 falls back to
            // English.
            VCCommonFunc.Instance.CultureFolder = "fr-CA";
            Assert.Equal(new[] { "Entretien", "Only in English" }, new HotTopics().GetTopicMessages().Select(m => m.Title));
            // For es-MX no item has that region, so there are no topics.
            VCCommonFunc.Instance.CultureFolder = "es-MX";
            Assert.Empty(new HotTopics().GetTopicMessages());

            VCCommonFunc.Instance.CultureFolder = "en-CA";
            // A truncated feed gives an empty result instead of an exception.
            _served = "<feed><hottopics><item id=\"1\">";
            Assert.Empty(new HotTopics().GetTopicMessages());

            // Without the key the download can't be kept encrypted, so it is not read.
            _served = Feed;
            // Renames the Aes element, so the key can no longer be found.
            File.WriteAllText(_config, File.ReadAllText(_config).Replace("<Aes>", "<NoAes>").Replace("</Aes>", "</NoAes>"));
            Assert.Empty(new HotTopics().GetTopicMessages());
        }

        [Fact]
        public void TheNotificationSettingsPageKeepsItsChoiceWhereTheTrayReadsIt()
        {
            var page = new MessageConfigViewModel();
            // By default, regular notifications are on and high-priority-only is off.
            Assert.True(page.ConfigSettings.NotifyNewInfoAtRegularIntervals && !page.ConfigSettings.NotifyOnlyHighPriorityInformation);

            page.ConfigSettings.NotifyNewInfoAtRegularIntervals = false;
            page.ConfigSettings.NotifyConnectedToPAYG = true;
            page._configSettingMgr.SaveConfigSetting(page.ConfigSettings);
            page.ConfigSettings = page._configSettingMgr.RestoreConfigSetting();
            // RestoreConfigSetting does not give back the values just saved: the regular-interval
            // option reads true again.
            Assert.True(page.ConfigSettings.NotifyNewInfoAtRegularIntervals);

            // Cancel on a fresh page returns what is stored: both changes saved above, with
            // high-priority-only still off.
            MessageConfigSettings saved = new MessageConfigViewModel()._configSettingMgr.Cancel();
            Assert.Equal(new[] { false, false, true }, new[] { saved.NotifyNewInfoAtRegularIntervals, saved.NotifyOnlyHighPriorityInformation, saved.NotifyConnectedToPAYG });
            Assert.True(File.Exists(Path.Combine(VCPathManager.VCProgramDataPath, "Config", "NotificationSetting.config")));
        }
    }
}

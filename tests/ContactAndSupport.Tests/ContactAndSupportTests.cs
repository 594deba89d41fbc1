/*
 * Composes the contact-and-support plug-in's parts with MEF, without its WPF screens and without
 * shell navigation, and checks how the view model, help links, command-line handling and help-menu
 * entries come out of a contacts XML in the language folder. A test writes that file, composes a
 * fresh container that also becomes AppCore.ApplicationService, and then reads the exports.
 * Dispose deletes the file and resets AppCore.HostProcess so that neither carries into the next
 * test; parallel runs are off because the tests share that file and those statics.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ContactAndSupportAPI;
using ContactAndSupportBL;
using ContactAndSupportPL;
using ContactAndSupportPL.ViewModel;
using MiteVelToolkit;
using MiteVelToolkit.App;
using MiteVelToolkit.App.AppCore.Service;
using MiteVelToolkit.HelpMenu;
using MiteVelToolkit.Localization;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContactAndSupportTests
{
    public class ContactAndSupportPluginTests : IDisposable
    {
        /// <summary>
        /// In this data the Id attribute is expected to be matched without regard to case
        /// ('otherlink' gives ContactId.OtherLink), a Contact without an Id still counts, and the
        /// Manual and Register entries are taken out of MyPELVOVAN into their own properties. The
        /// SupportWebsite text has spaces to be trimmed, and there is no troubleshooting element,
        /// so that link comes out empty.
        /// </summary>
        private const string Contacts =
            "<Contacts>" +
            "<ContactSony><Contact Id='OtherLink' LinkUrl='http://support.invalid/call' ImagePath='call.png'/><Contact LinkUrl='mailto:help@support.invalid'/></ContactSony>" +
            "<OnTheWeb><Contact Id='otherlink' LinkUrl='http://support.invalid/web'/></OnTheWeb>" +
            "<MyPELVOVAN><Contact Id='Manual' LinkUrl='http://localhost/manual/index.html' ImagePath='manual/index.html'/>" +
            "<Contact Id='Register' LinkUrl='http://support.invalid/register'/><Contact Id='Unknown' LinkUrl='http://support.invalid/other'/></MyPELVOVAN>" +
            "<SupportSection><CallCenter>http://support.invalid/cc</CallCenter><SupportWebsite> http://support.invalid/site </SupportWebsite>" +
            "<DownloadSoftwareAndDrivers>http://support.invalid/drivers</DownloadSoftwareAndDrivers></SupportSection>" +
            "</Contacts>";

        /// <summary>
        /// The file name is the plug-in's own constant, and it goes under the folder of the current
        /// language.
        /// </summary>
        private readonly string _contactsFile = Path.Combine(new LocalizationSupport().GetLangPath(), ContactAndSupport.CONTACTS_FILE_NAME);

        /// <summary>The plug-in's parts as the shell composes them, less its screens (WPF), with no shell navigation.</summary>
        private static CompositionContainer Compose()
        {
            // Only the view model and the module initializer are taken from the PL assembly by
            // type, so its screens are never composed.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ILocalizationSupport).Assembly), new AssemblyCatalog(typeof(ContactAndSupport).Assembly),
                new TypeCatalog(typeof(ContactAndSupportViewModel), typeof(ContactAndSupportModuleInit)));
            // The second argument makes the container thread-safe, because messages can reach the
            // parts on other threads.
            var container = new CompositionContainer(catalog, true);
            // A null INavigationManager export satisfies the parts' imports of the navigation
            // manager without a shell.
            container.ComposeExportedValue<INavigationManager>(null);
            // AppCore.ApplicationService is switched to this container, so the parts and the test
            // resolve from the same place.
            AppCore.ApplicationService = new ContainerApplicationService(container);
            return container;
        }

        public void Dispose()
        {
            File.Delete(_contactsFile);
            // The host kind goes back to the enum's zero value, because the manual-switch test
            // changes it.
            AppCore.HostProcess = default(VCHostProcess);
        }

        [Fact]
        public void TheContactPagesAndHelpLinksComeFromContactsXmlOfTheLanguageFolder()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_contactsFile));
            File.WriteAllText(_contactsFile, Contacts);
            var container = Compose();
            var viewModel = AppCore.ApplicationService.GetInstanceOf<ContactAndSupportViewModel>();
            var links = container.GetExportedValue<IContactAndSupportPelvovanUpdateLinks>();

            Assert.Equal(new[] { "http://support.invalid/call", "mailto:help@support.invalid" }, viewModel.ContactAndSupportInfo.ContactSony.Select(c => c.LinkUrl));
            Assert.Equal("call.png", viewModel.ContactAndSupportInfo.ContactSony[0].ImagePath);
            Assert.Equal(ContactId.OtherLink, viewModel.ContactAndSupportInfo.OnTheWeb.Single().ContactId);
            // The XML has no partner section, so that list is empty rather than null.
            Assert.Empty(viewModel.ContactAndSupportInfo.SonyPartners);
            Assert.Equal("manual/index.html", viewModel.MyPELVOVANManualContact.ImagePath);
            Assert.Equal("http://support.invalid/register", viewModel.MyPELVOVANWarrantyContact.LinkUrl);
            Assert.Equal(new[] { "http://support.invalid/other" }, viewModel.ContactAndSupportOtherInfo.MyPELVOVAN.Select(c => c.LinkUrl));
            Assert.Equal("http://support.invalid/site", links.SupportWebsiteURL);
            Assert.Equal("http://support.invalid/drivers", links.SupportByProductURL);
            Assert.Equal(string.Empty, links.TroubleshootingURL);
        }

        [Fact]
        public void AMalformedOrMissingContactsXmlGivesEmptyPagesAndNoHelpLinks()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_contactsFile));
            // The first 200 characters stop in the middle of an element, so the XML cannot be
            // parsed.
            File.WriteAllText(_contactsFile, Contacts.Substring(0, 200));
            var container = Compose();
            var viewModel = container.GetExportedValue<ContactAndSupportViewModel>();

            Assert.Empty(viewModel.ContactAndSupportInfo.ContactSony);
            Assert.Null(viewModel.MyPELVOVANManualContact);
            Assert.Equal(string.Empty, container.GetExportedValue<IContactAndSupportPelvovanUpdateLinks>().SupportWebsiteURL);
            // Once the file is gone, asking the IContactAndSupport export again is expected to
            // give an empty MyPELVOVAN list.
            File.Delete(_contactsFile);
            Assert.Empty(container.GetExportedValue<IContactAndSupport>().GetContactInformation().MyPELVOVAN);
        }

        [Fact]
        public void TheManualSwitchOpensTheManualPageInTheMainProgramOnly()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_contactsFile));
            File.WriteAllText(_contactsFile, Contacts);
            var container = Compose();
            // Running the module initializers makes the plug-in subscribe to command-line
            // messages; without this step the switch would go unheard.
            container.GetExportedValue<ModuleInitializer>().Initialize(container.GetExports<IModuleInit>().ToList());
            var opened = new BlockingCollectionOf<OpenManualXME>();
            // Messages are collected into a blocking collection so the test can wait for them with
            // a timeout.
            CrossModuleCommunication<OpenManualXME>.Subscribe(opened.Add);

            // As the agent the switch is ignored: nothing arrives within 500 ms.
            AppCore.HostProcess = VCHostProcess.VCAgent;
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-VaioManual" } });
            Assert.Null(opened.Take(500));

            AppCore.HostProcess = VCHostProcess.MiteVel;
            // The switch is put second to show it is found anywhere among the arguments.
            var command = new CommandLineParametersXME { CommandLineParameters = new[] { "-other", "-VaioManual" } };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(command);
            OpenManualXME manual = opened.Take(5000);

            Assert.Equal("-openmanualhtml", manual.EventTarget);
            Assert.Equal("http://localhost/manual/index.html", manual.HtmlFilePath);
            // The handled switch is replaced by an empty string in the published array, and the
            // other arguments are left as they are.
            Assert.Equal(new[] { "-other", string.Empty }, command.CommandLineParameters);
        }

        [Fact]
        public void TheHelpMenuHasTheManualThenASeparatorAndTheThreeSupportLinks()
        {
            Type[] types;
            try
            {
                // GetTypes throws ReflectionTypeLoadException if some types cannot be loaded; the
                // catch keeps those that loaded.
                types = typeof(ContactAndSupportViewModel).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            // The shell's help menu puts the entries in UIPriority order; an entry that must be
            // validated shows only with a command.
            var entries = types.Select(t => t.GetCustomAttribute<HelpMenuExportAttribute>()).Where(a => a != null).OrderBy(a => a.UIPriority)
                .Select(a => a.DisplayNameKey + " " + a.UIPriority + (a.MustValidate ? " validated" : string.Empty));
            // The "-" entry at 30 is the separator, placed between the manual entry at 20 and the
            // three support links at 40 to 60.
            Assert.Equal(new[]
            {
                "01.3.1_MenuOption_3 20 validated", "- 30", "01.3.1_MenuOption_4 40", "01.3.1_MenuOption_5 50", "01.3.1_MenuOption_6 60"
            }, entries);
        }

        /// <summary>
        /// Take returns null when nothing arrives in time, which is why T must be a reference type.
        /// </summary>
        private class BlockingCollectionOf<T> where T : class
        {
            private readonly System.Collections.Concurrent.BlockingCollection<T> _items = new System.Collections.Concurrent.BlockingCollection<T>();

            public void Add(T item)
            {
                _items.Add(item);
            }

            public T Take(int milliseconds)
            {
                T item;
                return _items.TryTake(out item, milliseconds) ? item : null;
            }
        }
    }
}

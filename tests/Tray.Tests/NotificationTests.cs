/*
 * Checks how the notification business layer is composed in the tray and how it holds toasts
 * during quiet time. ToastView exports INotificationPresentation with empty methods and reports
 * whether anything has subscribed to its action event. TrayHost runs the plug-in harness as the
 * tray process, with the Notification plug-in plus that view. The second test drives
 * NotificationBL.Utility through reflection to save toasts, resend them once, and recover from an
 * unreadable store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using NotificationAPI;
using NotificationBL;
using Solution.Updater.Utility;
using Solution.Updater.Utility.Harness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tray.Tests
{
    /// <summary>
    /// The toast view, which is WPF. (The business layer hands it the toasts through the UI
    /// dispatcher's Invoke(Action, DispatcherPriority), which Mono's WindowsBase lacks, so the
    /// toasts themselves are shown on Windows only.)
    /// </summary>
    [Export(typeof(INotificationPresentation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ToastView : INotificationPresentation
    {
        public event Action<List<NotificationItemState>> NotificationActionChanged;

        public bool IsHeard
        {
            // True once any handler is attached, which is how the first test sees that the
            // business layer subscribed.
            get { return NotificationActionChanged != null; }
        }

        /// <summary>
        /// Every presentation call does nothing, because the tests check composition and
        /// subscription, not what is shown.
        /// </summary>
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description) { }
        public void NotifyUserForProblemsAsync(string notification, string action, List<NotificationItemState> itemsState, NotificationType type, ToastDuration duration) { }
        public void NotifyUserRestartAsync(string notification) { }
        public void NotifyUserActionAsync(string title, string notification, string button1Txt, string button2Txt, bool showCheckbox) { }
        public void SetSystemTrayIconAsync(SystemStateIcon iconState) { }
        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior) { }
        public void SetSystemTrayTooltipAsync(string tooltip) { }
    }

    public class NotificationTests
    {
        /// <summary>The tray as a plug-in host: the notification business layer joins it with the toast view.</summary>
        private class TrayHost : VCAppHarness
        {
            public TrayHost()
            {
                // Plug-ins come from the test output folder and are initialized within Run.
                var startInfo = new HarnessStartInfo { RootPluginFolder = AppDomain.CurrentDomain.BaseDirectory, InitializePlugins = true, LogName = "Tray.log" };
                startInfo.Plugins.Add(new SimplePluginDefinition("Notification", Aspect.BL));
                Run(startInfo);
            }

            protected override void ConfigureHost()
            {
                // Marks the harness as the tray process, which the first test relies on for the
                // business layer to attach to the view.
                AppCore.HostProcess = VCHostProcess.TRAY;
            }

            protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
            {
                // Adds the view next to the plug-ins, so the business layer can import it.
                catalog.Catalogs.Add(new TypeCatalog(typeof(ToastView)));
            }
        }

        [Fact]
        public void InTheTrayTheBusinessLayerIsOnePartBehindItsContractsThatListensToTheToastView()
        {
            var tray = new TrayHost();
            try
            {
                var business = tray.GetInstanceOf<INotificationBusiness>();
                Assert.IsType<NotificationBL.Wcf.Notification>(business);
                // One shared instance answers each of the three contracts.
                Assert.Same(business, tray.GetInstanceOf<INotification>());
                Assert.Same(business, tray.GetInstanceOf<NotificationBL.Wcf.Notification>());
                // The tray is the process that shows the toasts, not one that hands them on to it.
                Assert.True(((ToastView)tray.GetInstanceOf<INotificationPresentation>()).IsHeard);
            }
            finally
            {
                // Runs in finally, so a failed assert does not leave the harness running for the
                // next test.
                tray.Shutdown();
            }
        }

        [Fact]
        public void ToastsHeldDuringQuietTimeComeBackOnceInTheirOrderAndAnUnreadableStoreStartsAfresh()
        {
            // A fresh ProgramData, so the held-toast store starts empty.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            // Found by name and created with nonPublic set to true, so a non-public constructor
            // can be used.
            Type utilityType = typeof(NotificationInformation).Assembly.GetType("NotificationBL.Utility");
            object utility = Activator.CreateInstance(utilityType, true);
            // GetMethod(name) finds only public methods and throws if the name is overloaded.
            Func<string, object[], object> call = (name, args) => utilityType.GetMethod(name).Invoke(utility, args);
            Func<List<NotificationInformation>> resend = () =>
            {
                // The list is passed in the argument array because reflection writes a ref or out
                // result back there, and it is read from items[0].
                var items = new object[] { new List<NotificationInformation>() };
                call("ResendNotificationAfterQuietTime", items);
                return (List<NotificationInformation>)items[0];
            };

            // Where the shell can't tell (not Windows), the user counts as reachable.
            Assert.Equal(true, call("PopUpNotification", new object[0]));
            call("SaveNotificationDuringQuietTime", new object[] { new NotificationInformation { NotificationAPI = "NotifyUserAsync", Notification = "first", Type = NotificationType.Information } });
            call("SaveNotificationDuringQuietTime", new object[] { new NotificationInformation { NotificationAPI = "NotifyUserForProblemsAsync", Notification = "second",
                ItemsState = new List<NotificationItemState> { new NotificationItemState { ProblemId = "P1" } } } });

            // The first resend returns both held toasts in the order saved, marked displayed, with
            // their type and problem states kept.
            List<NotificationInformation> held = resend();
            Assert.Equal(new[] { "first", "second" }, held.Select(i => i.Notification));
            Assert.True(held.All(i => i.Displayed));
            Assert.Equal(NotificationType.Information, held[0].Type);
            Assert.Equal("P1", held[1].ItemsState.Single().ProblemId);
            // A second resend is empty, because held toasts come back only once.
            Assert.Empty(resend());

            // The store is one XML file per user in ProgramData's Notification folder.
            string store = Path.Combine(VCPathManager.VCProgramDataPath, "Notification", Environment.UserName + ".xml");
            // Unclosed XML makes the store unreadable, so the next save starts a new list that
            // holds only "third".
            File.WriteAllText(store, "<ArrayOfNotificationInformation><Notification>");
            call("SaveNotificationDuringQuietTime", new object[] { new NotificationInformation { NotificationAPI = "NotifyUserAsync", Notification = "third" } });
            Assert.Equal(new[] { "third" }, resend().Select(i => i.Notification));
        }
    }
}

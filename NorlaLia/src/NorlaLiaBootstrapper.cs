/*
 * Bootstraps the NorlaLia host process. ValidateRunningHostProcesses uses two named events to
 * handle the "/haltall" argument, to forward the command line to an instance already running in
 * this session, or to refuse to start when one runs in another session. ConfigureHost sets the UI
 * culture and the host resources. ConfigureDefaultServices opens the progress and cross-process
 * hosts on a background thread. CreateShell returns the MainWindow from the composition container,
 * or null when VCLoader is running or the application's drive has less than 50 MB free.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MiteVelToolkit.App;
using MiteVelToolkit.CrossProcessCommunication;
using MiteVelToolkit.Localization;
using MiteVelToolkit.ExternalStatus;
using MiteVelToolkit;
using MiteVelToolkit.BaseClasses;
using NorlaLia.View;
using NorlaLia.Wcf;
using MiteVelToolkit.UserAccountCheck;
namespace NorlaLia
{
	public class NorlaLiaBootstrapper : BaseBootstrapper
	{
		/// <summary>
		/// 52428800 bytes equals 50 × 1048576 bytes, which is 50 MB.
		/// </summary>
		private const int MINIMUM_FREE_HARDDRIVE_SPACE_MB = 52428800;
		public NorlaLiaBootstrapper(string[] commandLineArguments) : base(commandLineArguments)
		{
		}
		protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
		{
			// Adds this assembly to the catalog, so its exported parts, such as MainWindow and the
			// view models, can be composed.
			aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(NorlaLiaBootstrapper).Assembly));
		}
		protected override void ConfigureHost()
		{
			AppCore.HostProcess = VCHostProcess.NorlaLia;
			ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
			ILocalizationSupport localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
			// The UI culture comes from the culture name that ILocalizationSupport reports.
			localizationService.SetUICulture(new CultureInfo(localizationSupport.GetCurrentCultureName()));
			localizationService.AssignResourcesForPlugin(null, Properties.Resources.ResourceManager);
			localizationService.LocalizationScope = LocalizationScope.Host;
		}
		protected override void ConfigureDefaultServices()
		{
			base.ConfigureDefaultServices();
			// The hosts are opened on a separate background thread at below-normal priority, so
			// this method returns without waiting for them.
			new Thread(StartHosts)
			{
				Name = "PELVOVAN Shell Host Initialization Thread",
				Priority = ThreadPriority.BelowNormal,
				IsBackground = true
			}.Start();
		}
		private void StartHosts()
		{
			ProgressDataHost progressDataHost = new ProgressDataHost();
			progressDataHost.Open();
			CrossProcessCommunicationHost crossProcessCommunicationHost = new CrossProcessCommunicationHost();
			crossProcessCommunicationHost.Open();
		}
		protected override Window CreateShell()
		{
			// If VCLoader is running, the method shows a localized message and returns no window.
			if (IsVCLoaderRunning())
			{
				ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
				MessageBox.Show(localizationService.GetLocalizedResource<string>(null, "11.10_Message_1"), localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.OK);
				return null;
			}
			// The free-space check applies to the drive that holds the executing assembly.
			string pathRoot = Path.GetPathRoot(Assembly.GetExecutingAssembly().Location);
			if (pathRoot != null)
			{
				DriveInfo driveInfo = new DriveInfo(pathRoot);
				if (driveInfo.AvailableFreeSpace < 52428800L)
				{
					ILocalizationService spaceLocalizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
					// The message shows the shortfall in MB; with 31457280 bytes (30 MB) free,
					// (52428800 − 31457280) / 1048576 = 20, so it shows "20 MB".
					MessageBox.Show(string.Format(spaceLocalizationService.GetLocalizedResource<string>(null, "HDDSpaceNotEnoughRunVC"), (52428800L - driveInfo.AvailableFreeSpace) / 1048576L + " MB"));
					return null;
				}
			}
			return base.Container.GetExportedValue<MainWindow>();
		}
		protected override bool ValidateRunningHostProcesses()
		{
			bool result = true;
			bool isLocalCreated = false;
			bool isGlobalCreated = false;
			bool showAlreadyRunning = false;
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			// The name has no "Global\" prefix, so this event lives in the session-local namespace
			// and detects an instance in the same session; the next event is visible across all
			// sessions.
			App._interProcessLocalEvent = GetEventHandle("Local_NorlaLia_Sync_Eevent", ref isLocalCreated);
			App._interProcessGlobalEvent = GetEventHandle("Global\\Inter_NorlaLia_Sync_Eevent", ref isGlobalCreated);
			// Only the first real argument is checked, since element 0 is the executable path, and
			// the comparison ignores case.
			if (commandLineArgs.Length > 1 && commandLineArgs[1].ToLowerInvariant().Equals("/haltall"))
			{
				// isGlobalCreated is false when the global event already existed, meaning another
				// instance opened it; setting it wakes that instance's HaltAllThreadStart waiter.
				// This process then exits without showing any UI.
				if (!isGlobalCreated && App._interProcessGlobalEvent != null)
				{
					App._interProcessGlobalEvent.Set();
				}
				Environment.Exit(0);
			}
			// The local event already existed, so an instance runs in this session; the command
			// line is sent to it, and this process exits below.
			if (!isLocalCreated)
			{
				result = false;
				commandLineArgs = Environment.GetCommandLineArgs();
				CrossProcessCommunicationProxy crossProcessCommunicationProxy = new CrossProcessCommunicationProxy();
				crossProcessCommunicationProxy.SendCommand(VCHostProcess.NorlaLia, commandLineArgs);
			}
			else if (!isGlobalCreated)
			{
				showAlreadyRunning = true;
				result = false;
			}
			if (showAlreadyRunning)
			{
				ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
				string localizedResource = localizationService.GetLocalizedResource<string>(null, "Error_Already_Running");
				MessageBox.Show(localizedResource);
			}
			if (!result)
			{
				Environment.Exit(0);
			}
			// This is reached only when both events were newly created; the process then starts
			// listening for a later "/haltall".
			HaltAllThreadStart();
			return result;
		}
		private bool IsVCLoaderRunning()
		{
			bool result = false;
			// GetProcessesByName takes the name without the ".exe" extension; any matching process
			// counts.
			int processCount = Process.GetProcessesByName("VCLoader").Length;
			if (processCount > 0)
			{
				result = true;
			}
			return result;
		}
		private void HaltAllThreadStart()
		{
			// Blocks until "/haltall" sets the global event, then closes on the UI thread; the
			// thread is a background thread, so it does not keep the process alive.
			new Thread(delegate
			{
				// If the global event could not be obtained, the thread ends at once, and
				// "/haltall" cannot close this instance.
				if (App._interProcessGlobalEvent != null)
				{
					App._interProcessGlobalEvent.WaitOne();
					AppCore.UIDispatcher.Invoke((Action)delegate
					{
						CloseMainWindow();
					}, DispatcherPriority.DataBind, new object[0]);
				}
			}
			)
			{
				Priority = ThreadPriority.Normal,
				IsBackground = true
			}.Start();
		}
		private void CloseMainWindow()
		{
			// While the external executable reports itself as launched, a message is shown
			// instead, and the application keeps running.
			if (MiteVelToolkit.ExternalStatus.ExternalStatus.IsExternalEXELaunched())
			{
				ILocalizationService localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
				string message = (string)localizationService.GetLocalizedResource(string.Empty, "02.03_Message_1");
				string caption = (string)localizationService.GetLocalizedResource(string.Empty, "02.00_Logo_A");
				MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				Application.Current.Shutdown();
			}
		}
		/// <summary>
		/// Opens the named event, or creates it, and returns null if both fail. isCreated is set to
		/// true only when this call created the event.
		/// </summary>
		private EventWaitHandle GetEventHandle(string ewhName, ref bool isCreated)
		{
			EventWaitHandle eventWaitHandle = null;
			bool notFound = false;
			bool accessDenied = false;
			bool createdNew = false;
			try
			{
				eventWaitHandle = EventWaitHandle.OpenExisting(ewhName);
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				notFound = true;
			}
			catch (UnauthorizedAccessException)
			{
				accessDenied = true;
			}
			// The Everyone well-known SID is translated to its account name, which the access
			// rules below use.
			SecurityIdentifier everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
			NTAccount account = everyoneSid.Translate(typeof(NTAccount)) as NTAccount;
			string identity = account.ToString();
			if (notFound)
			{
				try
				{
					EventWaitHandleSecurity eventWaitHandleSecurity = new EventWaitHandleSecurity();
					// A new event denies Everyone the Modify and Synchronize rights, and allows
					// ReadPermissions and ChangePermissions.
					EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(identity, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
					eventWaitHandleSecurity.AddAccessRule(rule);
					rule = new EventWaitHandleAccessRule(identity, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions, AccessControlType.Allow);
					eventWaitHandleSecurity.AddAccessRule(rule);
					// The event is manual-reset, so one Set releases every waiter and stays
					// signaled.
					eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out createdNew, eventWaitHandleSecurity);
				}
				catch
				{
					eventWaitHandle = null;
				}
			}
			else if (accessDenied)
			{
				try
				{
					// The event exists but full access was refused; it is reopened with only
					// permission rights, so the Deny rule can be replaced with an Allow rule for
					// Modify and Synchronize before a full reopen.
					eventWaitHandle = EventWaitHandle.OpenExisting(ewhName, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);
					EventWaitHandleSecurity accessControl = eventWaitHandle.GetAccessControl();
					EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(identity, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
					accessControl.RemoveAccessRule(rule);
					rule = new EventWaitHandleAccessRule(identity, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
					accessControl.AddAccessRule(rule);
					eventWaitHandle.SetAccessControl(accessControl);
					eventWaitHandle = EventWaitHandle.OpenExisting(ewhName);
				}
				catch (UnauthorizedAccessException)
				{
					// Any other failure in this branch is swallowed.
					eventWaitHandle = null;
				}
				catch
				{
				}
			}
			isCreated = createdNew;
			return eventWaitHandle;
		}
	}
}

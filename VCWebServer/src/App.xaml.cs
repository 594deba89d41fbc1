/*
 * Runs one web server process per machine, with a named event shared across sessions as its
 * control channel. At startup it opens or creates that event. A command-line argument makes the
 * process act as a one-shot command: signal running servers to quit, or add or remove the loopback
 * exemption, then exit. Without an argument it starts a thread that waits for the signal, adds the
 * loopback exemption, and quits if another process with the same name is running. Otherwise it
 * runs the bootstrapper. GetEventHandle must run before HaltAllThreadStart, since the watcher only
 * waits when the shared handle is non-null.
 */
namespace VCWebServer
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using Microsoft.Win32;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using MiteVelToolkit.App;
    using VCWebServer.ListenerUtilities;
    using MiteVelToolkit.KnownPath;
	
	public partial class App : Application
    {
		/// <summary>
		/// Shared handle, set once in OnStartup and read by the halt watcher thread; null when the
		/// event could neither be opened nor created.
		/// </summary>
		public static EventWaitHandle InterProcessGlobalEvent
        {
            get { return App.ipGlobalEvent; }
            set { App.ipGlobalEvent = value; }
        }

        /// <summary>
        /// The "Global\" prefix puts the event in the machine-wide kernel namespace, so processes
        /// in different logon sessions reach the same object.
        /// </summary>
        public const string GlobalWebServerSyncEvent = @"Global\Inter_VCWebServer_Sync_Eevent";

        private static EventWaitHandle ipGlobalEvent;
        private static ThreadStart haltAllThreadWatchStart;

        /// <summary>
        /// Every failure during startup is swallowed by the outer catch, so a broken start leaves
        /// the application running without a main window rather than crashing.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Becomes true only when GetEventHandle creates the event in this process, not
                // when it opens an existing one.
                bool isCreated = false;

                // args
                string[] args = System.Environment.GetCommandLineArgs();

                InterProcessGlobalEvent = GetEventHandle(GlobalWebServerSyncEvent, ref isCreated);

                //Make Sure only One Copy is running
                if (args.Length > 1)
                {
                    #region args != null
                    // args[1] is the first user argument, because GetCommandLineArgs puts the
                    // executable path at index 0. Comparison is case-insensitive, so "/haltall"
                    // matches too.
                    if ((args[1].ToUpperInvariant().Equals("/HALTALL")) &&
                        (!isCreated) &&
                        (null != InterProcessGlobalEvent))
                    {
                        // The signal is sent only when the event already existed, so some other
                        // process created it. Being manual-reset, it stays set and wakes every
                        // waiting instance at once.
                        InterProcessGlobalEvent.Set();
                    }

                    // The command forms are mutually exclusive in practice, and any argument,
                    // recognised or not, ends with Exit(0) below.
                    if (args[1].ToUpperInvariant().Equals("/UNINSTALL"))
                    {
                        LoopbackUtilities.DeleteLoopbackProcess();
                    }

                    if (args[1].ToUpperInvariant().Equals("/INSTALL"))
                    {
                        LoopbackUtilities.AddLoopbackProcess();
                    }

                    // Exit from current VCWebServer instance
                    System.Environment.Exit(0);
                    #endregion
                }

                // The watcher starts before the duplicate-instance check, so even a process about
                // to exit is briefly listening for the halt signal.
                HaltAllThreadStart();

                // Runs on every normal start; AddLoopbackProcess skips the add when the exemption
                // is already listed.
                LoopbackUtilities.AddLoopbackProcess();

                int runningInstances = 0;
                // The count includes this process. For example, a second copy sees 2 and exits,
                // while the first copy saw 1 and continued.
                runningInstances = Process.GetProcessesByName(
                                       Process.GetCurrentProcess().ProcessName)
                                       .Length;

                if (runningInstances > 1)
                {
                    System.Environment.Exit(0);
                }

                base.OnStartup(e);

                // e.Args, unlike GetCommandLineArgs, excludes the executable path, so the
                // bootstrapper receives only user arguments (none on this path).
                VCWebServerBootstrapper bootstrapper = new VCWebServerBootstrapper(e.Args);
                bootstrapper.Run();

                // Set after Run so the application ends when the shell window created by the
                // bootstrapper closes.
                base.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            catch
            {
                //Do Nothing
            }
        }

        /// <summary>
        /// Starts a thread that blocks until another process signals the shared event, then
        /// terminates this whole process.
        /// </summary>
        private static void HaltAllThreadStart()
        {
            Thread thread;
            thread = new Thread(
                () =>
            {
                // With a null handle the thread ends at once and this instance cannot be halted
                // through the event.
                if (InterProcessGlobalEvent != null)
                {
                    InterProcessGlobalEvent.WaitOne();

                    // Exit from current VCWebServer instance
                    Environment.Exit(0);
                }
            });

            thread.Priority = ThreadPriority.Normal;
            // A background thread does not keep the process alive on its own.
            thread.IsBackground = true;

            thread.Start();
        }

        /// <summary>
        /// Helper function, the WaitHandle for the event. Event Wait Handler for the app to synchronize all Global Access Apps.
        /// </summary>
        /// <returns>Wait Handler for the app.</returns>
        private static EventWaitHandle GetEventHandle(string ewhName, ref bool isCreated)
        {
            // Tries to open the named event first. If it does not exist, the event is created with
            // an access list; if it exists but cannot be opened, its access list is rewritten and
            // it is reopened. Returns null when every path fails.
            EventWaitHandle globalEvent = null;

            // Only one of the two flags can be set, because each comes from a separate catch of
            // the same call.
            bool ewhootNotFound = false;
            bool ewhNoAccess = false;
            bool ewhCreatedNew = false;

            // OpenExisting with no rights argument asks for Synchronize and Modify, which WaitOne
            // and Set need.
            try
            {
                // support: non-admin user
                globalEvent = EventWaitHandle.OpenExisting(ewhName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                ewhootNotFound = true;
            }
            catch (System.UnauthorizedAccessException)
            {
                // cannot access non-admin user
                ewhNoAccess = true;
            }

            // find name of group EVERYONE (it depends on OS language)
            SecurityIdentifier worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Translating the well-known world SID gives the localized group name, so the rules
            // below name the right group whatever the OS language.
            NTAccount account = worldSid.Translate(typeof(NTAccount)) as NTAccount;
            string everyoneName = account.ToString();

            // The new event denies the world group Modify and Synchronize, which makes a default
            // OpenExisting from another process throw UnauthorizedAccessException and land in the
            // branch below. The group may still read and change the permissions, which that branch
            // relies on.
            if (ewhootNotFound == true)
            {
                try
                {
                    // support: non-admin user
                    // shared object with logon session can access by only administrators
                    EventWaitHandleSecurity eweSecurity = new EventWaitHandleSecurity();

                    // deny "EVERYONE" access
                    EventWaitHandleAccessRule eweDenyAccessRule = new EventWaitHandleAccessRule(
                        everyoneName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Deny);
                    eweSecurity.AddAccessRule(eweDenyAccessRule);

                    // accept user defined "read permissions" and "change permissions"
                    EventWaitHandleAccessRule eweSecurityAccessRule = new EventWaitHandleAccessRule(
                        everyoneName,
                        EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions, // allow user can change the security later
                        AccessControlType.Allow);
                    eweSecurity.AddAccessRule(eweSecurityAccessRule);

                    globalEvent = new EventWaitHandle(
                        false, // initial non-signaled
                        EventResetMode.ManualReset, // signaled state want to keep until Reset.
                        ewhName,
                        out ewhCreatedNew, // newly created event?
                        eweSecurity); // security
                }
                catch
                {
                    // On failure ewhCreatedNew keeps false, so the caller sees isCreated false and
                    // a null handle.
                    globalEvent = null;
                }
            }
            else if (ewhNoAccess == true)
            {
                // event already exist, and access denied
                try
                {
                    //  change access right from 'read / change security' to 'read permissions / change permissions'
                    globalEvent = EventWaitHandle.OpenExisting(
                        ewhName,
                        EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions); // allow user can change the security later

                    // then user can change the security by himself
                    EventWaitHandleSecurity aceSecurity = globalEvent.GetAccessControl();

                    // The rule must match the deny entry written at creation, both in rights and
                    // in group name, for RemoveAccessRule to take it out.
                    EventWaitHandleAccessRule mututeDenyRule = new EventWaitHandleAccessRule(
                        everyoneName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Deny);
                    aceSecurity.RemoveAccessRule(mututeDenyRule);

                    EventWaitHandleAccessRule mutexGrantRule = new EventWaitHandleAccessRule(
                        everyoneName,
                        EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                        AccessControlType.Allow);
                    // After the deny entry is gone, the allow entry grants Modify and Synchronize.
                    // Writing it back with SetAccessControl lets the plain OpenExisting that
                    // follows succeed.
                    aceSecurity.AddAccessRule(mutexGrantRule);
                    globalEvent.SetAccessControl(aceSecurity);

                    // now, you can OpenExisting by specify EventWaitHandleRights.Synchronize only
                    globalEvent = EventWaitHandle.OpenExisting(ewhName);
                }
                catch (System.UnauthorizedAccessException)
                {
                    // When even the permission-only open is refused, the caller gets null and the
                    // halt watcher does nothing.
                    globalEvent = null;
                }

                catch
                {
                }
            }

            // True only on the creation path, when the constructor reported a new kernel object.
            isCreated = ewhCreatedNew;
            return globalEvent;
        }
    }
}

/*
 * Gathers static helpers for the update UI: a per-type cache of ITemplate instances guarded by one
 * shared lock, the application's base directory as a plain path, Windows task dialogs, and two
 * checks of the user's rights. Every mask-based ShowTaskDialog overload ends in the int version,
 * which builds the dialog on the UI dispatcher and then shows it on the calling thread. The
 * two-button overload instead configures a dialog supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.App;
using MiteVelToolkit.Localization;

namespace ManageMyUpdateAPI
{
    public static class ManageUpdateUtility
    {
        /// <summary>
        /// Holds one instance per exact template type; both template methods read it only while
        /// holding locker.
        /// </summary>
        private static readonly Dictionary<Type, ITemplate> _templates = new Dictionary<Type, ITemplate>();
        private static object locker = new object();

        public static T GetTemplate<T>() where T : ITemplate, new()
        {
            lock (locker)
            {
                if (!_templates.ContainsKey(typeof(T)))
                {
                    // For a value type, default(T) is not null and is cached as it is. For a
                    // reference type, default(T) is null, so a new instance is created once and
                    // reused on later calls.
                    T template = (default(T) != null) ? default(T) : new T();
                    _templates.Add(typeof(T), template);
                }
                return (T)_templates[typeof(T)];
            }
        }

        public static T GetFirstMatchTemplate<T>() where T : ITemplate, new()
        {
            lock (locker)
            {
                // Unlike GetTemplate, this never creates anything. It returns the first cached
                // instance assignable to T, which may be of a derived type, in the dictionary's
                // enumeration order, and throws when none has been cached.
                foreach (var item in _templates.Values)
                {
                    if (item is T)
                    {
                        return (T)item;
                    }
                }
                throw new Exception("No instances of this type exists.");
            }
        }
        
        public static string DoaminRootDirectory()
        {
            string codeBase = AppDomain.CurrentDomain.BaseDirectory;
            UriBuilder uri = new UriBuilder(codeBase);
            // UriBuilder escapes characters such as spaces as %20 in Path, and unescaping restores
            // them. GetDirectoryName then cuts after the last separator, so C:\App\bin\ becomes
            // C:\App\bin.
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        public static TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
           
            TaskDialog taskDialog = new TaskDialog();
            Action action = (() =>
            {
                // Maps the mask bits to buttons: 1 Ok, 2 Yes, 4 No, 8 Cancel, 0x10 Retry, 0x20
                // Close. For example, 6 gives Yes and No, and 0 gives no standard buttons.
                TaskDialogStandardButtons buttons = 0;
                if ((buttonSet & 1) == 1)
                {
                    buttons |= TaskDialogStandardButtons.Ok;
                }
                if ((buttonSet & 8) == 8)
                {
                    buttons |= TaskDialogStandardButtons.Cancel;
                }
                if ((buttonSet & 2) == 2)
                {
                    buttons |= TaskDialogStandardButtons.Yes;
                }
                if ((buttonSet & 4) == 4)
                {
                    buttons |= TaskDialogStandardButtons.No;
                }
                if ((buttonSet & 0x20) == 0x20)
                {
                    buttons |= TaskDialogStandardButtons.Close;
                }
                if ((buttonSet & 0x10) == 0x10)
                {
                    buttons |= TaskDialogStandardButtons.Retry;
                }

                // Falls back to the application's main window as owner. The owner is read inside
                // the dispatcher call so the Window is touched on its own thread.
                taskDialog.OwnerWindowHandle = new WindowInteropHelper(parentWindow != null ? parentWindow : Application.Current.MainWindow).Handle;

                taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;

                taskDialog.Icon = icon;
                taskDialog.StandardButtons = buttons;
                taskDialog.InstructionText = instruction;
                taskDialog.Caption = caption;
                taskDialog.Text = content;
            });
            // Invoke blocks until the dialog is configured, so Show below sees the finished
            // settings.
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            return taskDialog.Show();
        }

        /// <summary>
        /// A message with an Ok button and the information icon.
        /// </summary>
        public static TaskDialogResult ShowTaskDialog(string caption, string content, string instruction)
        {
            return ShowTaskDialog(caption, content, instruction, 1, TaskDialogStandardIcon.Information);
        }

        /// <summary>
        /// The standard buttons have the values of the bit mask above.
        /// </summary>
        public static TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, TaskDialogStandardButtons buttons, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
            return ShowTaskDialog(caption, content, instruction, (int)buttons, icon, parentWindow);
        }

        public static TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, uint buttonSet, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
            // Only the low six bits are tested, so the cast to int does not change which buttons
            // appear.
            return ShowTaskDialog(caption, content, instruction, (int)buttonSet, icon, parentWindow);
        }

        public static void ShowTaskDialog(TaskDialog taskDialog, string caption, string content, string instruction, string button1Text, string button2Text, EventHandler actionNowButton_Click, EventHandler actionLaterButton_Click, Window parentWindow = null)
        {
            taskDialog.Caption = caption;
            taskDialog.Text = content;
            taskDialog.InstructionText = instruction;
            taskDialog.Icon = TaskDialogStandardIcon.None;
            // The dialog cannot be dismissed except through one of the two buttons, whose click
            // handlers come from the caller; here the owner window is read directly on the calling
            // thread.
            taskDialog.Cancelable = false;
            taskDialog.OwnerWindowHandle = new WindowInteropHelper(parentWindow != null ? parentWindow : Application.Current.MainWindow).Handle;

            var nowBtn = new TaskDialogButton("ActionNowButton", button1Text);
            nowBtn.Click += actionNowButton_Click;
            // The now button is the default one, so Enter picks it.
            nowBtn.Default = true;
            taskDialog.Controls.Add(nowBtn);

            var laterBtn = new TaskDialogButton("ActionLaterButton", button2Text);
            laterBtn.Click += actionLaterButton_Click;
            taskDialog.Controls.Add(laterBtn);

            taskDialog.Show();
            taskDialog = null;
        }

        public static bool IsGuest()
        {
            bool isGuest = false;
            // A user counts as a guest whenever VCCommonFunc reports no membership in the
            // administrators group.
            if (!VCCommonFunc.Instance.IsUserInAdminGroup())
            {
                isGuest = true;
            }
            return isGuest;
        }

        public static bool IsRunningAsAdministor()
        {
            bool isRunningAdmin = false;
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal currentPrincipal = new WindowsPrincipal(currentIdentity);
            // Checks the Administrator role of the current process identity. Under UAC this is
            // false for a non-elevated process even when the user belongs to the group.
            isRunningAdmin = currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            return isRunningAdmin;
        }
    }
}

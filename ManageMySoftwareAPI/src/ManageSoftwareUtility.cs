/*
 * Shared static helpers: a cache holding one template instance per type, the application's base
 * folder, two task dialogs owned by the WPF main window, and an admin-group test. GetTemplate is
 * the only code that fills the cache, so GetFirstMatchTemplate finds something only after a
 * GetTemplate call for a matching type.
 */
using System;
using System.Collections.Generic;
using Utility = MiteVel.Utilities.VCUtilities;
using System.IO;
using System.Windows.Interop;
using System.Windows;

using Microsoft.WindowsAPICodePack.Dialogs;

namespace ManageMySoftwareAPI
{
    public static class ManageSoftwareUtility
    {
        /// <summary>
        /// Guards the template cache while the lookup methods check, add to or search it.
        /// </summary>
        private static object locker = new object();

        private readonly static Dictionary<Type, ITemplate> _templates = new Dictionary<Type, ITemplate>();

        public static T GetTemplate<T>() where T : ITemplate, new()
        {
            lock (locker)
            {
                // The check and the add both happen under the lock, so two threads asking for the
                // same type at once end up sharing one new T().
                if (!_templates.ContainsKey(typeof(T)))
                {
                    _templates.Add(typeof(T), new T() as ITemplate);
                }
            }
            return (T)_templates[typeof(T)];
        }

        public static T GetFirstMatchTemplate<T>() where T : ITemplate, new()
        {
            lock (locker)
            {
                foreach (ITemplate template in _templates.Values)
                {
                    // Uses is, so a cached instance of a type derived from T also matches; when
                    // several match, dictionary enumeration order decides which one is returned.
                    if (template is T)
                    {
                        return (T)template;
                    }
                }
                // Raised when no cached template is assignable to T; unlike GetTemplate, this
                // method never creates one.
                throw new Exception("No instances of this type exists.");
            }
        }

        public static string DoaminRootDirectory()
        {
            string rootdir = System.AppDomain.CurrentDomain.BaseDirectory;

            UriBuilder uri = new UriBuilder(rootdir);
            // Unescaping turns %20 and similar sequences back into characters; GetDirectoryName
            // then keeps everything before the final separator, so a trailing separator on
            // BaseDirectory decides whether its last folder is kept.
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// buttonSet is a bit mask: 0x1 Ok, 0x2 Yes, 0x4 No, 0x8 Cancel, 0x10 Retry, 0x20 Close.
        /// For example 0x6 gives Yes and No; any other bits are ignored.
        /// </summary>
        public static TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            TaskDialog _mTaskDialog = new TaskDialog();

            TaskDialogStandardButtons taskDialogButtons = new TaskDialogStandardButtons();

            // TaskDialogButton is of flags enum type
            if (((int)buttonSet & 0x1) == 0x1)
            {
                taskDialogButtons |= TaskDialogStandardButtons.Ok;
            }

            if (((int)buttonSet & 0x8) == 0x8)
            {
                taskDialogButtons |= TaskDialogStandardButtons.Cancel;
            }

            if (((int)buttonSet & 0x2) == 0x2)
            {
                taskDialogButtons |= TaskDialogStandardButtons.Yes;
            }

            if (((int)buttonSet & 0x4) == 0x4)
            {
                taskDialogButtons |= TaskDialogStandardButtons.No;
            }

            if (((int)buttonSet & 0x20) == 0x20)
            {
                taskDialogButtons |= TaskDialogStandardButtons.Close;
            }

            if (((int)buttonSet & 0x10) == 0x10)
            {
                taskDialogButtons |= TaskDialogStandardButtons.Retry;
            }

            // Reads Application.Current.MainWindow, so both overloads need a running WPF
            // application with a main window and must be called from its UI thread.
            _mTaskDialog.OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            _mTaskDialog.Icon = icon;
            _mTaskDialog.StandardButtons = taskDialogButtons;
            _mTaskDialog.InstructionText = instruction;
            _mTaskDialog.Caption = caption;
            _mTaskDialog.Text = content;

            // Set the result code and return.
            return _mTaskDialog.Show();
        }

        public static void ShowTaskDialog(TaskDialog taskDialog, string caption, string content, string instruction, string button1Text, string button2Text
            , EventHandler actionNowButton_Click, EventHandler actionLaterButton_Click)
        {
            taskDialog.OwnerWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            taskDialog.Caption = caption;
            taskDialog.Text = content;
            taskDialog.InstructionText = instruction;
            taskDialog.Icon = TaskDialogStandardIcon.None;
            // Not cancelable, so the dialog can only be closed through the two buttons added
            // below; the first one is the default.
            taskDialog.Cancelable = false;

            TaskDialogButton buttonActionNow = new TaskDialogButton("ActionNowButton", button1Text);
            buttonActionNow.Click += actionNowButton_Click;
            buttonActionNow.Default = true;
            taskDialog.Controls.Add(buttonActionNow);

            TaskDialogButton buttonActionLater = new TaskDialogButton("ActionLaterButton", button2Text);
            buttonActionLater.Click += actionLaterButton_Click;
            taskDialog.Controls.Add(buttonActionLater);

            taskDialog.Show();
            // This only clears the local parameter; the caller's TaskDialog reference is
            // unaffected.
            taskDialog = null;
        }

        public static bool IsGuest()
        {
            bool isGuest = false;
            // Any account outside the admin group counts as a guest here.
            if (!Utility.VCCommonFunc.Instance.IsUserInAdminGroup())
            {
                isGuest = true;
            }

            return isGuest;
        }
    }
}

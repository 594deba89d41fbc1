// Stand-in for the Windows API Code Pack's task dialog (Microsoft.WindowsAPICodePack.Dialogs), which is
// not served here. It shows the dialog as a Windows message box with the closest set of buttons and
// answers with the button the user pressed.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>The buttons a dialog shows, as a bit mask: 1 Ok, 2 Yes, 4 No, 8 Cancel, 16 Retry, 32 Close.</summary>
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    /// <summary>The button the user closed the dialog with.</summary>
    public enum TaskDialogResult
    {
        None,
        Ok,
        Yes,
        No,
        Cancel,
        Retry,
        Close
    }

    public enum TaskDialogStandardIcon
    {
        None,
        Error,
        Information
    }

    public class TaskDialog
    {
        private const uint MB_OK = 0x0, MB_OKCANCEL = 0x1, MB_YESNOCANCEL = 0x3, MB_YESNO = 0x4, MB_RETRYCANCEL = 0x5;
        private const uint MB_ICONERROR = 0x10, MB_ICONINFORMATION = 0x40;
        private const int IDOK = 1, IDCANCEL = 2, IDRETRY = 4, IDYES = 6, IDNO = 7;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

        public IntPtr OwnerWindowHandle { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public string InstructionText { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }

        /// <summary>Blocks until the user closes the dialog.</summary>
        public TaskDialogResult Show()
        {
            TaskDialogStandardButtons buttons = StandardButtons;
            uint type;
            if (Has(buttons, TaskDialogStandardButtons.Yes) || Has(buttons, TaskDialogStandardButtons.No))
                type = Has(buttons, TaskDialogStandardButtons.Cancel) ? MB_YESNOCANCEL : MB_YESNO;
            else if (Has(buttons, TaskDialogStandardButtons.Retry))
                type = MB_RETRYCANCEL;
            else if (Has(buttons, TaskDialogStandardButtons.Cancel))
                type = MB_OKCANCEL;
            else
                type = MB_OK;

            if (Icon == TaskDialogStandardIcon.Error)
                type |= MB_ICONERROR;
            else if (Icon == TaskDialogStandardIcon.Information)
                type |= MB_ICONINFORMATION;

            string text = string.IsNullOrEmpty(InstructionText) ? Text : InstructionText + Environment.NewLine + Environment.NewLine + Text;

            switch (MessageBox(OwnerWindowHandle, text, Caption, type))
            {
                case IDOK:
                    // A message box has no Close button of its own: its single button stands for it.
                    return Has(buttons, TaskDialogStandardButtons.Close) && !Has(buttons, TaskDialogStandardButtons.Ok)
                        ? TaskDialogResult.Close : TaskDialogResult.Ok;
                case IDYES:
                    return TaskDialogResult.Yes;
                case IDNO:
                    return TaskDialogResult.No;
                case IDRETRY:
                    return TaskDialogResult.Retry;
                case IDCANCEL:
                    return TaskDialogResult.Cancel;
                default:
                    return TaskDialogResult.None;
            }
        }

        private static bool Has(TaskDialogStandardButtons buttons, TaskDialogStandardButtons button)
        {
            return (buttons & button) == button;
        }
    }
}

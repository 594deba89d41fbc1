/*
 * Shows a modal Windows API Code Pack task dialog built from a caption, text, instruction, icon
 * and an integer button mask, and returns the button the user chose.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;

namespace VCREAD
{
    class TaskDialogWrapper
    {
        public static TaskDialogResult Show(Window wnd, string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            TaskDialog td = new TaskDialog();
            // A null window falls back to the application's main window as the dialog owner.
            td.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(wnd == null ? Application.Current.MainWindow : wnd).Handle;
            TaskDialogStandardButtons buttons = 0;

            // buttonSet uses the same bit values as TaskDialogStandardButtons, and each of the six
            // checks copies one bit. So Yes|No, cast to int, yields the Yes and No buttons, and
            // any other bits are ignored.
            if ((buttonSet & ((int)TaskDialogStandardButtons.Ok)) == ((int)TaskDialogStandardButtons.Ok))
                buttons |= TaskDialogStandardButtons.Ok;

            if ((buttonSet & ((int)TaskDialogStandardButtons.Cancel)) == ((int)TaskDialogStandardButtons.Cancel))
                buttons |= TaskDialogStandardButtons.Cancel;

            if ((buttonSet & ((int)TaskDialogStandardButtons.Yes)) == ((int)TaskDialogStandardButtons.Yes))
                buttons |= TaskDialogStandardButtons.Yes;

            if ((buttonSet & ((int)TaskDialogStandardButtons.No)) == ((int)TaskDialogStandardButtons.No))
                buttons |= TaskDialogStandardButtons.No;

            if ((buttonSet & ((int)TaskDialogStandardButtons.Close)) == ((int)TaskDialogStandardButtons.Close))
                buttons |= TaskDialogStandardButtons.Close;

            if ((buttonSet & ((int)TaskDialogStandardButtons.Retry)) == ((int)TaskDialogStandardButtons.Retry))
                buttons |= TaskDialogStandardButtons.Retry;

            td.Icon = icon;
            td.StandardButtons = buttons;
            td.InstructionText = instruction;
            td.Caption = caption;
            td.Text = content;
            
            // Blocks until the dialog closes.
            return td.Show();
        }
    }
}

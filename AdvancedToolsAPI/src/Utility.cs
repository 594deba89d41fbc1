using Microsoft.WindowsAPICodePack.Dialogs;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// Helpers the recovery tools share before they launch.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Shows a task dialog with the given standard buttons (a TaskDialogStandardButtons mask)
        /// and returns the button the user chose.
        /// </summary>
        public static TaskDialogResult ShowDialog(string title, string instruction, string text, int buttons, TaskDialogStandardIcon icon)
        {
            TaskDialog dialog = new TaskDialog
            {
                Caption = title,
                InstructionText = instruction,
                Text = text,
                StandardButtons = (TaskDialogStandardButtons)buttons,
                Icon = icon,
                Cancelable = true,
                StartupLocation = TaskDialogStartupLocation.CenterScreen,
            };
            return dialog.Show();
        }
    }
}

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace SelfHealBL
{
    /// <summary>
    /// The self-heal plug-in's helpers: its messages as task dialogs, and running the patch
    /// installer for its exit code.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Shows a task dialog over the application's main window; buttonSet is a bit mask: 1 Ok,
        /// 2 Yes, 4 No, 8 Cancel, 16 Retry, 32 Close.
        /// </summary>
        public static TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            TaskDialog taskDialog = new TaskDialog();
            taskDialog.StandardButtons = (TaskDialogStandardButtons)(buttonSet & 0x3F);
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                taskDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            }
            taskDialog.Icon = icon;
            taskDialog.InstructionText = instruction;
            taskDialog.Caption = caption;
            taskDialog.Text = content;
            return taskDialog.Show();
        }

        /// <summary>
        /// Runs the program in the working folder; when waitExist, waits for it and returns its exit
        /// code (for the installer, the number of patches it installed). 0 when it didn't run or
        /// isn't waited for.
        /// </summary>
        public static int GetEixtCodeFromProgram(string fileName, string commandLine, string workDirecotry, bool waitExist)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, commandLine ?? string.Empty)
                {
                    UseShellExecute = false,
                    WorkingDirectory = workDirecotry
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (!waitExist)
                    {
                        return 0;
                    }
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}

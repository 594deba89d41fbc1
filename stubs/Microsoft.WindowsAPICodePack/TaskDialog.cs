// Stand-in for the Windows API Code Pack's task dialog (Microsoft.WindowsAPICodePack.Dialogs),
// which is not served here: a plain modal window with the caption, the text and the buttons. A
// standard button closes the dialog with its result; a caller's button runs the caller's Click
// handler, which closes the dialog with a result; a Closing handler may keep it open.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>The standard buttons a dialog shows, as a bit mask.</summary>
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

    public enum TaskDialogResult
    {
        None,
        Ok,
        Yes,
        No,
        Cancel,
        Retry,
        Close,
        CustomButtonClicked
    }

    public enum TaskDialogStandardIcon
    {
        None,
        Warning,
        Error,
        Information,
        Shield
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public bool Default { get; set; }

        /// <summary>The shield of a step that asks for administrator rights; shown as a note in the text.</summary>
        public bool ShowElevationIcon { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            EventHandler handler = Click;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A caller's button shown as a link with a line of explanation under its text.</summary>
    public class TaskDialogCommandLink : TaskDialogButton
    {
        public TaskDialogCommandLink(string name, string text, string instruction)
            : base(name, string.IsNullOrEmpty(instruction) ? text : text + "\n" + instruction)
        {
        }
    }

    /// <summary>The result the dialog is closing with; a handler may cancel the closing.</summary>
    public class TaskDialogClosingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public TaskDialogResult TaskDialogResult { get; set; }
    }

    public class TaskDialog
    {
        private Form _form;
        private TaskDialogResult _result = TaskDialogResult.Cancel;

        public TaskDialog()
        {
            Controls = new Collection<TaskDialogButton>();
        }

        public IntPtr OwnerWindowHandle { get; set; }
        public bool Cancelable { get; set; }
        public Collection<TaskDialogButton> Controls { get; private set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public string InstructionText { get; set; }
        public string Caption { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public string Text { get; set; }
        public TaskDialogStartupLocation StartupLocation { get; set; }

        /// <summary>
        /// Shows the dialog until a button's handler closes it, or the user closes it where it is
        /// Cancelable; that gives Cancel.
        /// </summary>
        public TaskDialogResult Show()
        {
            _result = TaskDialogResult.Cancel;
            using (_form = new Form { Text = Caption, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = Cancelable,
                MinimizeBox = false, MaximizeBox = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                if (!string.IsNullOrEmpty(InstructionText))
                {
                    layout.Controls.Add(new Label { Text = InstructionText, AutoSize = true, Font = new Font(_form.Font, FontStyle.Bold) });
                }
                layout.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(400, 0) });
                var buttons = new FlowLayoutPanel { AutoSize = true };
                foreach (TaskDialogButton control in Controls)
                {
                    TaskDialogButton button = control;
                    var formButton = new Button { Text = button.ShowElevationIcon ? button.Text + " (admin)" : button.Text, AutoSize = true };
                    formButton.Click += (sender, e) => button.RaiseClick();
                    buttons.Controls.Add(formButton);
                    if (button.Default)
                    {
                        _form.AcceptButton = formButton;
                    }
                }
                foreach (TaskDialogStandardButtons standard in Enum.GetValues(typeof(TaskDialogStandardButtons)))
                {
                    if (standard != TaskDialogStandardButtons.None && (StandardButtons & standard) == standard)
                    {
                        var result = (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), standard.ToString());
                        var formButton = new Button { Text = standard.ToString(), AutoSize = true };
                        formButton.Click += (sender, e) => Close(result);
                        buttons.Controls.Add(formButton);
                    }
                }
                layout.Controls.Add(buttons);
                _form.Controls.Add(layout);
                _form.StartPosition = StartupLocation == TaskDialogStartupLocation.CenterOwner && OwnerWindowHandle != IntPtr.Zero
                    ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                _form.FormClosing += (sender, e) => e.Cancel = !Cancelable && e.CloseReason == CloseReason.UserClosing && _result == TaskDialogResult.Cancel;
                IWin32Window owner = OwnerWindowHandle != IntPtr.Zero ? new Owner(OwnerWindowHandle) : null;
                _form.ShowDialog(owner);
            }
            _form = null;
            return _result;
        }

        /// <summary>Raised before the dialog closes with a result; Cancel keeps it open.</summary>
        public event EventHandler<TaskDialogClosingEventArgs> Closing;

        /// <summary>Closes the dialog from a caller's button.</summary>
        public void Close()
        {
            Close(TaskDialogResult.CustomButtonClicked);
        }

        public void Close(TaskDialogResult result)
        {
            var closing = new TaskDialogClosingEventArgs { TaskDialogResult = result };
            if (Closing != null)
            {
                Closing(this, closing);
            }
            if (closing.Cancel)
            {
                return;
            }
            _result = result;
            if (_form != null)
            {
                _form.Close();
            }
        }

        private class Owner : IWin32Window
        {
            public Owner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}

using Microsoft.WindowsAPICodePack.Dialogs;

namespace VCREAD
{
    /// <summary>
    /// The button sets the wizard's dialogs ask TaskDialogWrapper.Show for, in its bit mask of
    /// TaskDialogStandardButtons values; they combine with |, e.g. OK | Cancel.
    /// </summary>
    static class TaskDialogCommonButtons
    {
        public const int OK = (int)TaskDialogStandardButtons.Ok;
        public const int Cancel = (int)TaskDialogStandardButtons.Cancel;
        public const int Close = (int)TaskDialogStandardButtons.Close;
        public const int YesNo = (int)(TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No);
    }
}

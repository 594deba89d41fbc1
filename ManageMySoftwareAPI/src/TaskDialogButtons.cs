namespace ManageMySoftwareAPI
{
    /// <summary>
    /// The button bits of ManageSoftwareUtility.ShowTaskDialog's buttonSet; combine them with |,
    /// for example Yes | No.
    /// </summary>
    public static class TaskDialogButtons
    {
        public const int Ok = 0x1;
        public const int Yes = 0x2;
        public const int No = 0x4;
        public const int Cancel = 0x8;
        public const int Retry = 0x10;
        public const int Close = 0x20;
    }
}

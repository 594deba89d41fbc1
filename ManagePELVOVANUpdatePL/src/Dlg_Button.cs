namespace ManagePELVOVANUpdatePL
{
    /// <summary>
    /// The buttons of the tile's task dialog, as bits of one mask.
    /// </summary>
    public enum Dlg_Button
    {
        OK = 0x1,
        YES = 0x2,
        NO = 0x4,
        CANCEL = 0x8,
        RETRY = 0x10,
        CLOSE = 0x20
    }
}

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>The sales regions, by the codes the update and self-heal parts compare.</summary>
    public enum Region
    {
        VOU = 5388,
        VOAP = 2031,
        VOJ = 4316,
        VOE = 4309,
        VOC = 2032
    }
}

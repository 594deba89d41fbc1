namespace SelfHealUpdate
{
    public partial class PELVOVANBox
    {
        /// <summary>The button layouts that PELVOVANBox(string, int) takes: 1 is a single OK.</summary>
        public enum PELVOVANButton
        {
            VB_OK = 1
        }
    }
}

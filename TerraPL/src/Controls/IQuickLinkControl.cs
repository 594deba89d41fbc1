namespace TerraPL.Controls
{
    /// <summary>The Solution Center's quick links, beside its problems and solutions.</summary>
    public interface IQuickLinkControl
    {
        /// <summary>Points the troubleshooter link at the troubleshooter hub, if it is loaded.</summary>
        void SetTroubleShooterLink();
    }
}

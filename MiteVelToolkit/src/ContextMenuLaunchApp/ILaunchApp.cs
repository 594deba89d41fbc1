namespace MiteVelToolkit.ContextMenuLaunchApp
{
    /// <summary>Starts one of the suite's programs (beside the tray) with its switches.</summary>
    public interface ILaunchApp
    {
        void LaunchApplication(string application, string arguments);
    }
}

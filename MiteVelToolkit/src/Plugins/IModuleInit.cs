namespace MiteVelToolkit.Plugins
{
    /// <summary>
    /// A plug-in assembly's start: exported as IModuleInit, it is called once its assembly is
    /// loaded, first ConfigureLocalization (to hand its resources to the localization service),
    /// then Initialize.
    /// </summary>
    public interface IModuleInit
    {
        bool IsInitialized { get; }
        void ConfigureLocalization();
        void Initialize();
    }
}

namespace MiteVelToolkit.App
{
    /// <summary>
    /// Where CrossModuleCommunication runs a subscriber's handler. The parts name the same three
    /// places in several ways, so those names are aliases of one value.
    /// </summary>
    public enum DispatchThread
    {
        /// <summary>On the publisher's thread, before Publish returns (the default).</summary>
        Publisher = 0,
        CurrentThread = Publisher,
        Current = Publisher,
        Calling = Publisher,
        PluginThread = Publisher,

        /// <summary>On the UI thread, through its dispatcher.</summary>
        UIThread,
        UI = UIThread,
        UiThread = UIThread,
        GUI = UIThread,
        Dispatcher = UIThread,
        AnyUIThread = UIThread,
        InMasterThread = UIThread,
        MainThread = UIThread,
        MAIN_THREAD = UIThread,
        Main = UIThread,
        ApplicationMain = UIThread,

        /// <summary>On a thread-pool thread, so Publish does not wait for the handler.</summary>
        Background,
        BackgroundThread = Background,
        RunOnBackground = Background,
        TPL = Background,
        Async = Background,
        NonGUI = Background,
        IO = Background
    }
}

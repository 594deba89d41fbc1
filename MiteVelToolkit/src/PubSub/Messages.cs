namespace MiteVelToolkit.PubSub
{
    /// <summary>
    /// Published by the bootstrapper once the plug-ins are loaded (LoadEvent) and their modules
    /// initialized (InitializedEvent).
    /// </summary>
    public class PluginLoadXME : BaseXME
    {
        public bool LoadEvent { get; set; }
        public bool InitializedEvent { get; set; }
    }

    /// <summary>
    /// The program's command line, published after the plug-ins have initialized, and again with
    /// the arguments a second launch forwards to the running instance.
    /// </summary>
    public class CommandLineParametersXME : BaseXME
    {
        public string[] CommandLineParameters { get; set; }
    }

    /// <summary>A command from one plug-in to the others of the same process.</summary>
    public class CrossPluginCommandXME : BaseXME
    {
        public string Command { get; set; }
        public string Parameter { get; set; }
        public object Data { get; set; }
    }

    /// <summary>Asks the shell to show the given internet state on its indicator.</summary>
    public class RefreshInternetIconXME : BaseXME
    {
        public bool IsInternetConnected { get; set; }
    }

    /// <summary>Asks the shell whether the internet is reachable; the reply is a bool.</summary>
    public class QueryInternetIsConnectedXME : BaseXME
    {
    }

    /// <summary>Tells the plug-ins that the screen was rotated or its work area changed.</summary>
    public class RotateScreenXME : BaseXME
    {
    }
}

namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// The width a screen asks the shell's content panel for. The shell knows three widths:
    /// none, half (Left) and full; the plug-ins name them in several ways, so those names are
    /// aliases of these.
    /// </summary>
    public enum ShellState
    {
        /// <summary>No content panel.</summary>
        None = 0,
        NoSize = None,
        Mini,
        Collapsed,

        /// <summary>Half the shell's width.</summary>
        Left,
        Medium = Left,
        Normal = Left,
        Small = Left,
        Small2 = Left,
        Shrunk = Left,
        CozyMode = Left,
        Hub = Left,

        /// <summary>The shell's full width.</summary>
        Full,
        Expanded = Full,
        Expand = Full,
        ExpandedTabBar = Full,
        Maximized = Full,
        Maximised = Full,
        OptionsMaximized = Full,
        HubMaximized = Full,
        HubOnly = Full,
        Large = Full,
        FullShell = Full,
        Free = Full
    }
}

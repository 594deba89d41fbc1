/*
 * Defines event argument types that pair a property name with a result, flag or value, two event
 * handler delegates, and the string constants in PropertyName.
 */
using System;

namespace ManageMyUpdateAPI
{
    public class HistoryChangedEventArgs : EventArgs
    {
        public MiteVelToolkit.APIs.HistoryCategory Type { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Handlers receive ChangeUpdateBtnStateWhileVSSUEventArgs, whose disable flag is declared
    /// below.
    /// </summary>
    public delegate void ChangeUpdateBtnStateWhileVSSUEventHandler(object sender, ChangeUpdateBtnStateWhileVSSUEventArgs e);

    public delegate void CheckUpdateSoftwareListsEventHandler(object sender, EventArgs e);

    public class PropertyChangedArgs : EventArgs
    {
        public string PropertyName { get; set; }
    }

    public class UpdateErrorEventArgs : PropertyChangedArgs
    {
        public uint Error { get; set; }
    }

    public class DownloadPercentageEventArgs : PropertyChangedArgs
    {
        /// <summary>
        /// UpdateStatus.DownloadPercentage holds a fraction, such as 0.4 for 40 percent, so check
        /// which scale a sender uses.
        /// </summary>
        public double Percent { get; set; }
    }

    public class DownloadRemainingTimeEventArgs : PropertyChangedArgs
    {
        /// <summary>
        /// Unlike UpdateStatus.TimeRemain, which is already formatted text, this is a number.
        /// </summary>
        public long TimeRemain { get; set; }
    }

    public class ShutdownRestartedNeededEventArgs : PropertyChangedArgs
    {
        public RestartShutDown RestartOrShutDown { get; set; }
    }

    public class PlugInPowerCordEventEventArgs : PropertyChangedArgs
    {
        public int Result { get; set; }
    }

    public class NotifyConnectedToPaygNetworkEventArgs : PropertyChangedArgs
    {
        public int Result { get; set; }
        public bool notShowAgain { get; set; }
    }

    public class NotifyResumeUpdateEventArgs : PropertyChangedArgs
    {
        public int Result { get; set; }
    }

    public class NotifySelfUpdateEventArgs : PropertyChangedArgs
    {
        public int Result { get; set; }
    }

    public class ChangeUpdateBtnStateWhileVSSUEventArgs : PropertyChangedArgs
    {
        public bool disable { get; set; }
    }

    public class PropertyName
    {
        /// <summary>
        /// Const values are compiled into the code that uses them, so changing one requires
        /// rebuilding those callers. The space in Self Update is part of the value.
        /// </summary>
        public const string PROPERTY_UPDATE = "Update";
        public const string PROPERTY_SELF_UPDATE = "Self Update";
    }

}

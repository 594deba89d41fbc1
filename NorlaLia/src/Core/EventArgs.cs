namespace NorlaLia.Core
{
    using System;
    using NorlaLia.Model;

    #region Dependent Menu events (One item activity causes another to be active or deactivated)
    /// <summary>
    /// Custom event args for Dependent Menu Members
    /// </summary>
    public class MenuMemberEventArgs : EventArgs
    {
        /// <summary>
        /// Hub is the controlling menu member and CommandLink is the member that depends on it.
        /// </summary>
        public MenuMember Hub { get; set;}
        public MenuMember CommandLink { get; set; }
    }

    /// <summary>
    /// Custom event args for Dependent Live Tiles
    /// </summary>
    public class LiveTilesMemberEventArgs : EventArgs
    {
        /// <summary>
        /// Same pairing as for menu members, but for live tiles.
        /// </summary>
        public LiveTilesMember Hub { get; set; }
        public LiveTilesMember CommandLink { get; set; }
    }
    #endregion
}

/*
 * Shared compile-time values: layout widths read by the width converters, names for a machine-wide
 * and a session-local synchronization event, a configuration category key that the menu manager
 * checks, menu indices, and Win32 message and parameter numbers for settings broadcasts,
 * device-change notifications and session end.
 */
using System;


namespace NorlaLia
{
    internal class Constants
    {
        public const Int32 SIDE_BAR_WIDTH = 298;
        public const Int32 HALF_PAGE_MAX_WIDTH = 640;

        /// <summary>
        /// The Global\ prefix puts the named kernel object in the machine-wide namespace, so
        /// processes in different sessions open the same event.
        /// </summary>
        public const string GLOBAL_NORLALIA_SYNC_EVENT = "Global\\Inter_NorlaLia_Sync_Eevent";
        public const string LOCAL_NORLALIA_SYNC_EVENT = "Local_NorlaLia_Sync_Eevent";
        public const string METRICS_CONFIG_CATEGORY_KEY = "01.5.9_SubMenuOption_1";
        
        public const int EULA_MENU_INDEX = 70;
        public const int PELVOVAN_MENU_INDEX = 10;

        //Broadcast
        public const Int32 WM_SETTINGCHANGE = 0x001A;
		public const Int32 SPI_ICONVERTICALSPACING = 24;
        public const Int32 SPI_SETWORKAREA = 47;

        // DBT 
		public const Int32 DBT_DEVICEARRIVAL = 32768;
        public const Int32 DBT_DEVICEREMOVECOMPLETE = 32772;
        public const Int32 DBT_DEVTYP_VOLUME = 2;
        public const Int32 WM_DEVICECHANGE = 537;
        public const Int32 DRIVE_CDROM = 5;

        public const int WM_QUERYENDSESSION = 0x11;

        /// <summary>
        /// ShowContentPanelButtonWidthConverter returns the small width for true and the big width
        /// for false.
        /// </summary>
        public const int SHOW_CONTENT_PANEL_WIDTH_SMALL = 8;
        public const int SHOW_CONTENT_PANEL_WIDTH_BIG = 26;
    }
}

/*
 * Defines the report file-name prefixes, extensions and search patterns used across the analyzer,
 * and on construction prepares an output directory and picks one set of report names for a run.
 * The constructor creates the PrevReports, PeerReports and upload subfolders if they are absent.
 * It builds each report name from a prefix, a shared base name and an extension, and adds a
 * numeric suffix until none of the checked names exists in the directory. The chosen names and
 * base go into a fresh dtConfigInfo, which is handed to the caller's config through SetFileNames.
 */
using System;
using System.IO;
using static Analyzer.Interval;

namespace Analyzer
{
   class DtScpWifiConfigSetup
   {
      /// <summary>
      /// Both folder names begin with a backslash because callers append them straight to a
      /// directory path with no separator of their own.
      /// </summary>
      public static readonly string UPLOAD_DIR = "\\UpldReports";
      public static readonly string USERLOGS_DIR = "\\userlogs";
      public static readonly string DTREE_REPT_PRE = "DT";
      public static readonly string USER_REPT_PRE = "UR";

      public static readonly string WIFI_DAT_PRE = "w";
      public static readonly string TEMP_PRE = "temp_";

      public static readonly string WRITE_XML_EXT = ".xml";
      /// <summary>
      /// Both write extensions are .tdt, so SCP and the other summary reports share one extension;
      /// .td5, .da5 and .dat appear only in search patterns and in the AP file name.
      /// </summary>
      public static readonly string WRITE_TDT_V4_EXT = ".tdt";
      public static readonly string WRITE_TDT_V5_EXT = ".tdt";
      public static readonly string AP_V5_EXT = ".td5";
      public static readonly string FIND_TDT_V5_EXT = ".td5";
      public static readonly string FIND_DAT_V5_EXT = ".da5";
      public static readonly string FIND_DAT_V4_EXT = ".dat";

      public static readonly string SCP_REPT_PRE = "SCP";
      public static readonly string WIFI_REPT_PRE = "WIFI";
      public static readonly string BATT_REPT_PRE = "BATT";
      public static readonly string FGND_REPT_PRE = "FGND";
      public static readonly string THERM_REPT_PRE = "THERM";
      public static readonly string DISKTRACE_REPT_PRE = "DISKTRC";
      public static readonly string DEVICEUSE_REPT_PRE = "DEVUSE";
      public static readonly string QNR_REPT_PRE = "QNR";
      public static readonly string PROCHOTPLOG_REPT_PRE = "PHOTPLOG";
      public static readonly string ACCESS_POINT_REPT_PRE = "AP";

      /// <summary>
      /// Wildcard patterns for DirectoryInfo.GetFiles: for example FIND_WIFI_FILES is w*.da5 and
      /// FIND_MERGE_FILES is temp_merge*.da5; the temp_ patterns match intermediate files that the
      /// wifi summary deletes after saving.
      /// </summary>
      public static readonly string FIND_WIFI_FILES = WIFI_DAT_PRE + "*" + FIND_DAT_V5_EXT;
      public static readonly string FIND_BATT_FILES = "batt-screen*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_FGND_FILES = "fgnd*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_THERM_FILES = "therm*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_DISKTRACE_FILES = "dt*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_DEVICEUSE_FILES = "du*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_QNR_FILES = "qnr*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_PROCHOTPLOG_FILES = "prochotplog*" + FIND_TDT_V5_EXT;
      public static readonly string FIND_MERGE_FILES = TEMP_PRE + "merge*" + FIND_DAT_V5_EXT;
      public static readonly string FIND_COUNTER_FILES = TEMP_PRE + "counter_section*" + FIND_DAT_V5_EXT;
      public static readonly string FIND_SAMPLE_FILES = TEMP_PRE + "sample_section*" + FIND_DAT_V5_EXT;
      public static readonly string FIND_STRING_FILES = TEMP_PRE + "string_section*" + FIND_DAT_V5_EXT;

      /// <summary>
      /// Raw process-data patterns: the wifi summary cleanup uses s*.dat for version 5.0 and below
      /// and p*.dat above it.
      /// </summary>
      public static readonly string FIND_PROCESS_V4_FILES = "s*" + FIND_DAT_V4_EXT;
      public static readonly string FIND_PROCESS_V6_FILES = "p*" + FIND_DAT_V4_EXT;
      public static readonly string FIND_SSTATE_FILES = "sstates.sdt";

      /// <summary>
      /// Only DtConfig.FileBaseName is read from the passed config; the new names are built in a
      /// local dtConfigInfo and pushed back through SetFileNames at the end, so an exception before
      /// that leaves DtConfig's names unchanged.
      /// </summary>
      internal DtScpWifiConfigSetup( string dirname, dtConfigInfo DtConfig )
      {
         dtConfigInfo DtConfigInfo = new dtConfigInfo();
         DtConfigInfo.DirName = dirname;

         // Create is skipped when a folder already exists, so repeated runs reuse the same
         // subfolders.
         DirectoryInfo prevRptsDir = new DirectoryInfo( dirname + "\\PrevReports" );
         if ( !prevRptsDir.Exists )
            prevRptsDir.Create();
         DirectoryInfo peerRptsDir = new DirectoryInfo( dirname + "\\PeerReports" );
         if ( !peerRptsDir.Exists )
            peerRptsDir.Create();
         DirectoryInfo uploadDir = new DirectoryInfo( dirname + UPLOAD_DIR );
         if ( !uploadDir.Exists )
            uploadDir.Create();

         DateTime time = DateTime.Now;
         //Time handling in getting file basename.
         string writeTimeString1;
         // An empty base name falls back to the current date as yyyyMMdd, so runs on the same day
         // share a base and depend on the suffix loop below to stay apart.
         if ( DtConfig.FileBaseName == "" )
            writeTimeString1 = time.ToString( "yyyyMMdd" );
         else
            writeTimeString1 = DtConfig.FileBaseName;

         // writeTimeString1 keeps the unsuffixed base, so each retry appends a fresh suffix to it
         // rather than stacking suffixes.
         string writeTimeString = writeTimeString1;

         DtConfigInfo.DtreeReptFileName = DTREE_REPT_PRE + writeTimeString + WRITE_XML_EXT;
         DtConfigInfo.UserReptFileName = USER_REPT_PRE + writeTimeString + WRITE_XML_EXT;
         DtConfigInfo.SCPStatesFileName = SCP_REPT_PRE + writeTimeString + WRITE_TDT_V4_EXT;
         DtConfigInfo.WifiFileName = WIFI_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
         DtConfigInfo.BattFileName = BATT_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
         DtConfigInfo.FgndFileName = FGND_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
         DtConfigInfo.ThermFileName = THERM_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
         // The DISKTRC, DEVUSE, PHOTPLOG and QNR names and patterns are only set from version 6.0
         // up; below it those fields keep whatever the new dtConfigInfo starts with.
         if ( globalData.Version >= 6.0 )
         {
            DtConfigInfo.DiskTraceFileName = DISKTRACE_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.DeviceUseFileName = DEVICEUSE_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.ProcHotPLogFileName = PROCHOTPLOG_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.QnRFileName = QNR_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
         }
         // The AP name has no base or suffix, so every run uses the same AP file name, and it is
         // not part of the collision check.
         DtConfigInfo.ApFileName = ACCESS_POINT_REPT_PRE + AP_V5_EXT;
         DtConfigInfo.FindWifiFiles = FIND_WIFI_FILES;
         DtConfigInfo.FindBattFiles = FIND_BATT_FILES;
         DtConfigInfo.FindFgndFiles = FIND_FGND_FILES;
         DtConfigInfo.FindThermFiles = FIND_THERM_FILES;
         if ( globalData.Version >= 6.0 )
         {
            DtConfigInfo.FindDiskTraceFiles = FIND_DISKTRACE_FILES;
            DtConfigInfo.FindDeviceUseFiles = FIND_DEVICEUSE_FILES;
            DtConfigInfo.FindProcHotPLogFiles = FIND_PROCHOTPLOG_FILES;
            DtConfigInfo.FindQnRFiles = FIND_QNR_FILES;
         }

         // Tries suffixes -1 through -99: with base B, if DTB.xml or any other checked name
         // exists, all names become DTB-1.xml, SCPB-1.tdt and so on, then -2, until all are free
         // or seqNumber reaches 100.
         int seqNumber = 1;
         while ( ( File.Exists( dirname + "\\" + DtConfigInfo.DtreeReptFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.UserReptFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.SCPStatesFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.WifiFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.BattFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.FgndFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.ThermFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.DiskTraceFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.DeviceUseFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.QnRFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.ProcHotPLogFileName ) )
            && seqNumber < 100 )
         {
            writeTimeString = writeTimeString1 + "-" + seqNumber.ToString();
            DtConfigInfo.DtreeReptFileName = DTREE_REPT_PRE + writeTimeString + WRITE_XML_EXT;
            DtConfigInfo.UserReptFileName = USER_REPT_PRE + writeTimeString + WRITE_XML_EXT;
            DtConfigInfo.SCPStatesFileName = SCP_REPT_PRE + writeTimeString + WRITE_TDT_V4_EXT;
            DtConfigInfo.WifiFileName = WIFI_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.BattFileName = BATT_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.FgndFileName = FGND_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.ThermFileName = THERM_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            // Inside the loop the version 6.0 names are rebuilt whatever the version.
            DtConfigInfo.DiskTraceFileName = DISKTRACE_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.DeviceUseFileName = DEVICEUSE_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.QnRFileName = QNR_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            DtConfigInfo.ProcHotPLogFileName = PROCHOTPLOG_REPT_PRE + writeTimeString + WRITE_TDT_V5_EXT;
            seqNumber++;
         }

         // The base is stored with any suffix it received, for example B-1, so later writers use
         // the same stem as these names.
         DtConfigInfo.FileBaseName = writeTimeString;

         string Found = dirname + "\\" + DtConfigInfo.DtreeReptFileName;
         // After the loop the names can still collide when every suffix was taken; the run then
         // stops with an exception instead of reusing an existing report name.
         if ( File.Exists( dirname + "\\" + DtConfigInfo.DtreeReptFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.UserReptFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.SCPStatesFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.WifiFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.BattFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.FgndFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.ThermFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.DiskTraceFileName )
            || File.Exists( dirname + "\\" + DtConfigInfo.DeviceUseFileName ) || File.Exists( dirname + "\\" + DtConfigInfo.FindQnRFiles )
            || File.Exists( dirname + "\\" + DtConfigInfo.ProcHotPLogFileName ) )
         { throw new System.Exception( "Files like <" + dirname + "\\" + DtConfigInfo.DtreeReptFileName + "> exist, out of sequence numbers" ); }

         // Reached only when none of the checked names exists, so the caller's config receives a
         // complete set of names.
         DtConfig.SetFileNames( DtConfigInfo );
      }
   }
}

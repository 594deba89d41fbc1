/*
 * Builds per-interface wifi summaries from decoded sample files and writes them, together with
 * other collected trace files, into the upload folder. ComputeSummaries runs first: it picks a
 * platform helper from the first file's name and loads prior access-point data. It then walks each
 * sample's counters into a running state, hands scan data to the AP registry and stores state per
 * interface key in Interface_Dict. SaveSummaries then writes one section block per known interface
 * card into the wifi report and rewrites the AP file from the shared AP hash and registry,
 * deleting both outputs if writing fails. Afterwards it removes intermediate files, concatenates
 * battery, thermal, foreground and, from version 6.0, four more trace kinds behind a common
 * header, and moves each result to the upload folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static Analyzer.Interval;

namespace Analyzer
{
   public class WifiSummary
   {
      /// <summary>
      /// apHash and apRegistry are replaced on every ComputeSummaries call and read again by
      /// SaveSummaries, which reaches them only when Interface_Dict has entries, and only
      /// ComputeSummaries adds entries.
      /// </summary>
      private Platformisms fromPlatform;
      private ApHash apHash;
      private ApRegistry apRegistry;
      private WifiApLocaleTable wifiApLocaleTable;

      /// <summary>
      /// Keyed by InterfaceGuid + "!" + InterfaceCard and sorted, so interfaces are written in key
      /// order; this class never clears it, so repeated compute calls on one instance add to the
      /// earlier entries.
      /// </summary>
      public SortedDictionary<string, WifiInterface> Interface_Dict = new SortedDictionary<string, WifiInterface>();
      
      /// <summary>
      /// Primary wifi interval function
      /// </summary>
      /// <returns><c>DateTime</c>  Last sample DateTime</returns>
      public DateTime ComputeSummaries(List<filesamples_t> filesamples, dtConfigInfo DtConfigInfo)
      {
         int fileCnt;
         DateTime currSampleTime = DateTime.MinValue;

         fileCnt = filesamples.Count;

         // With no files nothing is set up, DateTime.MinValue is returned and Interface_Dict is
         // left unchanged.
         if (filesamples.Count < 1 )
         {
            return currSampleTime;
         }

         // The platform comes from the first letter of the first file's name only: a name starting
         // with w or s selects WindowsPlatformisms, a selects AndroidPlatformisms, and any other
         // letter uses the base Platformisms.
         string[] path = filesamples[0].path.Split( '\\' );
         string file0 = path[path.Length-1].Substring( 0, 1 );
         if ( file0 == "a" )
         {
            fromPlatform = new AndroidPlatformisms();
         }
         else if ( file0 == "s" || file0 == "w" )
         {
            fromPlatform = new WindowsPlatformisms();
         }
         else
         {           
            fromPlatform = new Platformisms();
         }

         apHash = new ApHash();
         // The registry is tied to a CSV path beside the first sample file, and ApFileRestore
         // reads saved AP data into the new hash and registry before any sample is processed.
         apRegistry = new ApRegistry( fromPlatform, apHash, filesamples[0].path + ".csv" );
         wifiApLocaleTable = new WifiApLocaleTable();
         ApFileRestore restore = new ApFileRestore( apHash, apRegistry );
         restore.ReadFile( DtConfigInfo );
        
         try
         {
            for (int fileNum = 0; fileNum < fileCnt; fileNum++)
            {
               // Files flagged as summaries skip the whole loop body, including the CloseStates
               // step and the final-interval step below.
               if (filesamples[fileNum].file_is_summary)
               {
                  continue;
               }
               string bssid = WifiConnectedTable.unkAp;

               // currSampleTime restarts at each file's start, so the ordering check compares
               // samples within one file; after the loops it holds the last sample time, which is
               // returned.
               currSampleTime = filesamples[fileNum].starttime;
               DateTime newSampleTime;
               string interfaceHash = "unknown";

               // One state object per file: a counter missing from a sample keeps its value from
               // earlier samples in the same file, and the last state is the one CloseStates
               // receives.
               WifiSampleState wifiSampleState = new WifiSampleState();

               for ( int sampleNum = 0; sampleNum < filesamples[fileNum].samples.Count; sampleNum++ )
               {
                  Sample sample = filesamples[ fileNum ].samples[ sampleNum ];
                  newSampleTime = filesamples[ fileNum ].starttime;
                  // Sample time is the file start plus the sample's timestamp in seconds; a time
                  // before the previous sample, or before the file start for the first sample, is
                  // logged and clamped to that earlier time, so times never run backwards within a
                  // file.
                  newSampleTime = newSampleTime.AddSeconds( sample.timestamp );
                  if ( newSampleTime < currSampleTime )
                  {
                     globalData.addmsg( "Sample time is less than last sample time" + newSampleTime + ", " + currSampleTime );
                     newSampleTime = currSampleTime;
                  }

                  DateTime JustDate = newSampleTime.Date;
                  //loop through this variable and process the samples.

                  int scanStartIndex = -1;

                  // The null test sits in the loop condition, so samples without wifi counters
                  // skip the walk.
                  for ( int ctrNum = 0; sample.wifi_ctrvals != null && ctrNum < sample.wifi_ctrvals.Count; ctrNum++ )
                  {
                     wifi_ctrSample ctrSample = sample.wifi_ctrvals[ ctrNum ];
                     switch ( ctrSample.wifiType )
                     {
                        case wifiSampleTypes.wifiState:
                           WifiState ws = new WifiState( ctrSample.wifiString );
                           // A scanning state, or an AP bssid, frequency or level counter, marks
                           // where scan data begins; the registry gets that start index and ctrNum
                           // is set to Count, which ends the walk and leaves the rest of the list
                           // to StoreScanSample.
                           if ( ws.state == WifiState.Types.scanning )
                           {
                              // Scan entries start just after the scanning state counter.
                              scanStartIndex = ctrNum + 1;
                              ctrNum = sample.wifi_ctrvals.Count;
                              apRegistry.StoreScanSample( scanStartIndex, sample.wifi_ctrvals, newSampleTime );
                           }
                           else
                           {
                              wifiSampleState.State = ws;
                           }
                           break;
                        case wifiSampleTypes.wifiError:
                           wifiSampleState.Error = ctrSample.wifiString;
                           break;
                        case wifiSampleTypes.wifiConnBssid:
                           wifiSampleState.ConnBssid = ctrSample.wifiString;
                           break;
                        case wifiSampleTypes.wifiConnLinkSpeed:
                           wifiSampleState.ConnLinkSpeed = ctrSample.val;
                           break;
                        case wifiSampleTypes.wifiConnLevel:
                           wifiSampleState.ConnLevel = ctrSample.val;
                           break;
                        case wifiSampleTypes.wifiConnInterfaceGuid:
                           wifiSampleState.InterfaceGuid = ctrSample.wifiString;
                           break;
                        case wifiSampleTypes.wifiConnInterfaceCard:
                           wifiSampleState.InterfaceCard = ctrSample.wifiString;
                           break;
                        case wifiSampleTypes.wifiConnSecurity:
                           wifiSampleState.Security = ctrSample.val;
                           break;
                        case wifiSampleTypes.wifiConnCypher:
                           wifiSampleState.Cypher = ctrSample.val;
                           break;
                        case wifiSampleTypes.wifiConnAuthentication:
                           wifiSampleState.Authentication = ctrSample.val;
                           break;
                        case wifiSampleTypes.wifiConnProfile:
                           wifiSampleState.Profile = ctrSample.wifiString;
                           break;
                        case wifiSampleTypes.wifiApBssid:
                           // A bssid counter is itself the first scan entry.
                           scanStartIndex = ctrNum;
                           ctrNum = sample.wifi_ctrvals.Count;
                           apRegistry.StoreScanSample( scanStartIndex, sample.wifi_ctrvals, newSampleTime );
                           break;
                        case wifiSampleTypes.wifiApFrequency:
                           // From a frequency counter the start index skips two entries, so a
                           // frequency at index 4 gives a start of 6.
                           scanStartIndex = ctrNum + 2;
                           ctrNum = sample.wifi_ctrvals.Count;
                           apRegistry.StoreScanSample( scanStartIndex, sample.wifi_ctrvals, newSampleTime );
                           break;
                        case wifiSampleTypes.wifiApLevel:
                           // From a level counter the start is the next entry.
                           scanStartIndex = ctrNum + 1;
                           ctrNum = sample.wifi_ctrvals.Count;
                           apRegistry.StoreScanSample( scanStartIndex, sample.wifi_ctrvals, newSampleTime );
                           break;
                        default:
                           // Unknown counter types are logged, and the walk goes on with the next
                           // counter.
                           globalData.addmsg( "Warning: Invalid Wifi Sample. May be extra info." );
                           break;
                     }
                  }

                  if ( sample.wifi_ctrvals != null )
                  {
                     // With GUID G and card C the key is "G!C"; because these fields persist in
                     // the file's state object, a sample without them reuses the previous values.
                     interfaceHash = wifiSampleState.InterfaceGuid + "!" + wifiSampleState.InterfaceCard;
                     if ( !Interface_Dict.ContainsKey( interfaceHash ) )
                     {
                        // A new interface is registered even when the check below skips storing
                        // this sample.
                        Interface_Dict.Add( interfaceHash, new WifiInterface( apHash, fromPlatform ) );
                     }
                     // A sample whose first counter is a wifiState holding the noIntf value
                     // creates the key but stores nothing; only the first counter is checked.
                     if ( ! ( sample.wifi_ctrvals[ 0 ].wifiType == wifiSampleTypes.wifiState &&
                        sample.wifi_ctrvals[ 0 ].val == (long) WifiState.Types.noIntf ) )
                     {
                        Interface_Dict[ interfaceHash ].StoreSample( wifiSampleState, apRegistry, newSampleTime );
                     }                     
                  }
      
               // Carries the clamped time into the next sample's ordering check.
               currSampleTime = newSampleTime;
               }
               // After each file every interface in the dictionary is closed, not only those seen
               // in this file, using the gap from this file's end to the next file's start; the
               // last file passes TimeSpan.MaxValue. All interfaces receive this file's final
               // wifiSampleState and last sample time.
               foreach ( KeyValuePair<string,WifiInterface> entity in Interface_Dict )
               {
                  if ( fileNum + 1 < fileCnt )
                  {
                     entity.Value.CloseStates( filesamples[ fileNum + 1 ].starttime - filesamples[ fileNum ].endtime, wifiSampleState, currSampleTime );
                  }
                  else
                  {
                     entity.Value.CloseStates( TimeSpan.MaxValue, wifiSampleState, currSampleTime );
                  }
               }
               // The final locale interval is stored once, after the last file, and only when that
               // file is not a summary.
               if ( fileNum + 1 == fileCnt )
               {
                  WifiApLocale.currLocale.StoreFinalInterval();
               }
            }
         }
         catch ( Exception e )
         {
            // Any exception stops processing of the remaining files; it is logged, and the time
            // reached so far is returned, with Interface_Dict keeping what was already stored.
            globalData.addmsg( "Exception thrown in WifiSummary ComputingSummaries" + e.Message );
         }
         return currSampleTime;
      }

      /// <summary>
      /// Writes wifi summary file to the configured directory
      /// </summary>
      /// <param name="DtConfig"><c>dtConfigInfo</c> DtConfig which includes the wifi summary filename</param>
      /// <param name="MySysInfo"><c>dtSysInfo</c>  System Information of the device</param>
      /// <param name="RequestedIntervalStart"><c>DateTime</c> Start of the device SCP Interval</param>
      /// <param name="RequestedIntervalEnd"><c>DateTime</c> End of the Device SCP Interval</param>
      public void SaveSummaries( dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd )
      {
         // The wifi name comes from DtScpWifiConfigSetup's chosen names; the AP file has a fixed
         // name, so each run replaces it.
         string outputFileName = DtConfig.FullPathname( DtConfig.WifiFileName );
         string accessPointFileName = DtConfig.FullPathname( DtConfig.ApFileName );

         StreamWriter outputFileStream = null;
         StreamWriter outputAPFileStream = null;

         try
         {
            // With no interfaces no wifi report is opened, but the cleanup, concatenations and
            // moves below still run.
            if ( Interface_Dict.Count > 0 )
            {
               outputFileStream = new StreamWriter( new FileStream( outputFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite ), System.Text.Encoding.UTF8 );
               outputFileStream.AutoFlush = true;

               foreach ( KeyValuePair<string,WifiInterface> entity in Interface_Dict )
               {
                  // Interfaces whose card is still "UnknownCard" are left out of both outputs.
                  if ( entity.Value.currState.InterfaceCard != "UnknownCard" )
                  {
                     outputFileStream.WriteLine( "[VersionDate]" );
                     // Escaping / and : makes them literal, giving MM/dd/yyyy HH:mm:ss in any
                     // culture instead of the culture's date and time separators.
                     outputFileStream.WriteLine( "{0}", DtConfig.VersionDate.ToString( @"MM\/dd\/yyyy HH\:mm\:ss" ) );
                     // Each interface gets its own block: version date, a header labelled with the
                     // card, then state, transition, connected, error, AP, connection RSS, AP
                     // channel and locale sections in that order; the AP-registry sections repeat
                     // the same shared data for every interface.
                     HeaderSave openHeaderObj = new HeaderSave( outputFileStream );
                     openHeaderObj.WriteHeaderStream( DtConfig, MySysInfo, entity.Value.currState.InterfaceCard, RequestedIntervalStart, RequestedIntervalEnd );
                     WifiStateSave stateSaveObj = new WifiStateSave( outputFileStream );
                     stateSaveObj.WriteItems( entity.Value.wifiStateTable.stateTable );
                     WifiStateTransitSave stateTransitSaveObj = new WifiStateTransitSave( outputFileStream );
                     stateTransitSaveObj.WriteHeaderStream();
                     stateTransitSaveObj.WriteItems( entity.Value.wifiStateTable.stateTransitTable );
                     WifiConnectedSave wifiConnectedObj = new WifiConnectedSave( outputFileStream );
                     wifiConnectedObj.WriteHeaderStream();
                     wifiConnectedObj.WriteItems( entity.Value.wifiConnectedTable );
                     WifiErrorSave errorSaveObj = new WifiErrorSave( outputFileStream );
                     errorSaveObj.WriteHeaderStream();
                     errorSaveObj.WriteItems( entity.Value.wifiErrorTable );
                     WifiApSave apSaveObj = new WifiApSave( outputFileStream );
                     apSaveObj.WriteHeaderStream();
                     apSaveObj.WriteItems( apRegistry );
                     // Below version 6.1 the plain RSS and channel tables are also written; from
                     // 6.1 only the per-connection tables are.
                     if ( globalData.Version < 6.1 )
                     {
                        WifiRssSave rssSaveObj = new WifiRssSave( outputFileStream );
                        rssSaveObj.WriteHeaderStream();
                        rssSaveObj.WriteItems( apRegistry );
                     }                     
                     WifiApConnRss apConnSaveObj = new WifiApConnRss( outputFileStream );
                     apConnSaveObj.WriteHeaderStream();
                     apConnSaveObj.WriteItems( apRegistry, entity.Value.wifiConnectedTable );
                     if ( globalData.Version < 6.1 )
                     {
                        WifiChannelSave channelSaveObj = new WifiChannelSave( outputFileStream );
                        channelSaveObj.WriteHeaderStream();
                        channelSaveObj.WriteItems( apRegistry );
                     }
                     WifiApChannelSave apChannelSaveObj = new WifiApChannelSave( outputFileStream );
                     apChannelSaveObj.WriteHeaderStream();
                     apChannelSaveObj.WriteItems( apRegistry, entity.Value.wifiConnectedTable );
                     WifiApLocaleSave apLocaleSaveObj = new WifiApLocaleSave( outputFileStream );
                     apLocaleSaveObj.WriteHeaderStream();
                     apLocaleSaveObj.WriteItems( apRegistry );
                     // The AP file is deleted and rewritten inside the loop, so with several
                     // interfaces it is written once per interface from the same hash and
                     // registry, and the last write remains.
                     if ( File.Exists( accessPointFileName ) )
                     {
                        File.Delete( accessPointFileName );
                     }
                     outputAPFileStream = new StreamWriter( accessPointFileName );
                     outputAPFileStream.AutoFlush = true;
                     ApFileSave apApFileSaveObj = new ApFileSave( outputAPFileStream );
                     apApFileSaveObj.WriteHeaderStream();
                     apApFileSaveObj.WriteItems( apHash );
                     ApFileLocaleSave apLocFileSaveObj = new ApFileLocaleSave( outputAPFileStream );
                     apLocFileSaveObj.WriteHeaderStream( "" );
                     apLocFileSaveObj.WriteItems( apRegistry );
                     // Closed at the end of each pass, so the next pass can delete and recreate
                     // it.
                     outputAPFileStream.Close();
                  }
               }
               outputFileStream.Close();
            }
         }
         catch ( Exception e )
         {
            // On any write failure both streams are closed and both outputs deleted, so no partial
            // report is left; MoveToUpload then finds no wifi file and returns.
            globalData.addmsg( "Warning: Exception writing wifi Summary to file: <" + outputFileName + ">. Exception: <" + e.Message + ">." );
            try
            {
               if ( outputFileStream != null )
               {
                  outputFileStream.Close();
               }
               if ( outputAPFileStream != null )
                  outputAPFileStream.Close();
            }
            catch ( Exception closeEx )
            {
               globalData.addmsg( "Warning: Exception in closing wifi Summary Summary file: <" + outputFileName + ">. Exception: <" + closeEx.Message + ">." );
            }
            try
            {
               if ( File.Exists( outputFileName ) )
               {
                  File.Delete( outputFileName );
               }
               if ( File.Exists( accessPointFileName ) )
               {
                  File.Delete( accessPointFileName );
               }
            }
            catch ( Exception deleteEx )
            {
               globalData.addmsg( "Warning: Exception deleting wifi Summary file: <" + outputFileName + ">. Exception: <" + deleteEx.Message + ">." );
            }
         }
         finally
         {
            // Runs after both the normal and the failure path, when the streams may already be
            // closed; a repeated Close on a StreamWriter has no further effect.
            try
            {
               if ( outputFileStream != null )
               {
                  outputFileStream.Close();
               }
               if ( outputAPFileStream != null )
                  outputAPFileStream.Close();
            }
            catch ( System.Exception e )
            {
               globalData.addmsg( "Warning: Exception in closing wifi Summary Summary file: <" + outputFileName + ">. Exception: <" + e.Message + ">." );
            }
         }
         //Move Summary file to Upload Folder.
         MoveToUpload( outputFileName, DtConfig.WifiFileName, DtConfig );

         // The w*.da5 files are removed here only for version 5.0 and below; the temp_ merge,
         // counter, sample and string files are removed on every call.
         if ( globalData.Version <= 5.0 )
         {
            DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_WIFI_FILES ); // Delete the intermediate wifi files
         }
         DeleteFiles(DtConfig.DirName, DtScpWifiConfigSetup.FIND_MERGE_FILES ); // Delete the temporary merge files
         DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_COUNTER_FILES );
         DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_SAMPLE_FILES );
         DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_STRING_FILES );

         // When bWillCallSummary is false, the raw process files (s*.dat up to 5.0, p*.dat plus
         // w*.da5 above it), sstates.sdt and the AP file are also removed.
         if ( ! globalData.bWillCallSummary )
         {
            if ( globalData.Version <= 5.0 )
            {
               DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_PROCESS_V4_FILES );
            }
            else
            {
               DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_PROCESS_V6_FILES );
               DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_WIFI_FILES );
            }
            DeleteFiles( DtConfig.DirName, DtScpWifiConfigSetup.FIND_SSTATE_FILES );
            if ( File.Exists( accessPointFileName ) )
            {
               File.Delete( accessPointFileName );
            }
         }

         // Each concatenation writes only when matching source files exist; otherwise no file is
         // created and the following MoveToUpload returns at once.
         string battFile = DtConfig.FullPathname( DtConfig.BattFileName );
         ConcatTdtsAndDeleteFiles( "Battery", battFile,
            DtConfig.DirName, DtConfig.FindBattFiles, DtConfig, MySysInfo,
            RequestedIntervalStart, RequestedIntervalEnd );
         // Move Summary file to Upload Folder.
         MoveToUpload( battFile, DtConfig.BattFileName, DtConfig );


         string thermFile = DtConfig.FullPathname( DtConfig.ThermFileName );
         ConcatTdtsAndDeleteFiles( "Thermal", thermFile,
            DtConfig.DirName, DtConfig.FindThermFiles, DtConfig, MySysInfo,
            RequestedIntervalStart, RequestedIntervalEnd );
         // Move Summary file to Upload Folder.
         MoveToUpload( thermFile, DtConfig.ThermFileName, DtConfig );

         string fgndFile = DtConfig.FullPathname( DtConfig.FgndFileName );
         // Foreground sources come from the userlogs subfolder; they are kept when the version is
         // above 5.0 and either below 6.0 or bWillCallSummary is set, and deleted after copying
         // otherwise.
         if ( globalData.Version <= 5.0 || ( globalData.Version >= 6.0 && ! globalData.bWillCallSummary ) )
         {
            ConcatTdtsAndDeleteFiles( "Foreground", fgndFile,
               DtConfig.DirName + DtScpWifiConfigSetup.USERLOGS_DIR, DtConfig.FindFgndFiles, DtConfig, MySysInfo,
               RequestedIntervalStart, RequestedIntervalEnd );
         }
         else
         {
            ConcatTdtsAndOptionalDeleteFiles( "Foreground", fgndFile,
               DtConfig.DirName + DtScpWifiConfigSetup.USERLOGS_DIR, DtConfig.FindFgndFiles, DtConfig, MySysInfo,
               RequestedIntervalStart, RequestedIntervalEnd, false );
         }
         // Move Summary file to Upload Folder.
         MoveToUpload( fgndFile, DtConfig.FgndFileName, DtConfig );

         // From version 6.0 four more trace kinds are concatenated, deleted and moved the same
         // way, using the names and patterns that DtScpWifiConfigSetup only sets from 6.0.
         if ( globalData.Version >= 6.0 )
         {
            string diskFile = DtConfig.FullPathname( DtConfig.DiskTraceFileName );
            ConcatTdtsAndDeleteFiles( "Disktrace", diskFile,
               DtConfig.DirName, DtConfig.FindDiskTraceFiles, DtConfig, MySysInfo,
               RequestedIntervalStart, RequestedIntervalEnd );
            // Move Summary file to Upload Folder.
            MoveToUpload( diskFile, DtConfig.DiskTraceFileName, DtConfig );
            string deviceuseFile = DtConfig.FullPathname( DtConfig.DeviceUseFileName );
            ConcatTdtsAndDeleteFiles( "DeviceUse", deviceuseFile,
               DtConfig.DirName, DtConfig.FindDeviceUseFiles, DtConfig, MySysInfo,
               RequestedIntervalStart, RequestedIntervalEnd );
            // Move Summary file to Upload Folder.
            MoveToUpload( deviceuseFile, DtConfig.DeviceUseFileName, DtConfig );
            string qnrFile = DtConfig.FullPathname( DtConfig.QnRFileName );
            ConcatTdtsAndDeleteFiles( "Qnr", qnrFile,
               DtConfig.DirName, DtConfig.FindQnRFiles, DtConfig, MySysInfo,
               RequestedIntervalStart, RequestedIntervalEnd );
            // Move Summary file to Upload Folder.
            MoveToUpload( qnrFile, DtConfig.QnRFileName, DtConfig );
            string procHotPLogFile = DtConfig.FullPathname( DtConfig.ProcHotPLogFileName );
            ConcatTdtsAndDeleteFiles( "ProcHotPLog", procHotPLogFile,
               DtConfig.DirName, DtConfig.FindProcHotPLogFiles, DtConfig, MySysInfo,
               RequestedIntervalStart, RequestedIntervalEnd );
            // Move Summary file to Upload Folder.
            MoveToUpload( procHotPLogFile, DtConfig.ProcHotPLogFileName, DtConfig );
         }
      }

      /// <summary>
      /// Deletes every file in the folder matching a GetFiles pattern. A failure on one file does
      /// not stop the rest; it is logged only when it has an inner exception that is not an
      /// IOException, and ignored otherwise. Errors while listing, such as a missing folder, are
      /// logged once.
      /// </summary>
      void DeleteFiles( string deleteFromFolder, string deleteFilenames )
      {
         try
         {
            DirectoryInfo wifiDirInfo = new DirectoryInfo( deleteFromFolder );
            FileInfo[] wifiFiles = wifiDirInfo.GetFiles( deleteFilenames );
            if ( wifiFiles.GetLength( 0 ) < 1 )
               return;
            foreach ( FileInfo wifiFile in wifiFiles )
            {
               //Delete the individual wifi files
               try
               {
                  wifiFile.Delete();
               }
               catch ( Exception e )
               {
                  if ( e.InnerException != null && e.InnerException.GetType() != typeof( System.IO.IOException ) )
                     globalData.addmsg( "Warning: Exception while deleting extra tdt files:" + e.Message );
               }
            }
         }
         catch ( Exception e )
         {
            globalData.addmsg( "Warning: Exception while finding files to delete: " + e.Message );
         }
      }

      /// <summary>
      /// Wrapper that always deletes the sources after a successful concatenation.
      /// </summary>
      void ConcatTdtsAndDeleteFiles( string devCollected, string concatTo, string concatFromFolder, string fromFilenames,
         dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd )
      {
         ConcatTdtsAndOptionalDeleteFiles( devCollected, concatTo, concatFromFolder, fromFilenames,
            DtConfig, MySysInfo, RequestedIntervalStart, RequestedIntervalEnd, true );
      }

      /// <summary>
      /// Builds one file from every match: a version-date line, a header naming devCollected, then
      /// each source's lines copied in the order GetFiles lists them. Sources are deleted only when
      /// delete is true and only after the output is closed, so an exception while copying leaves
      /// every source in place, and the log names the file being copied through currentFN.
      /// </summary>
      void ConcatTdtsAndOptionalDeleteFiles( string devCollected, string concatTo, string concatFromFolder, string fromFilenames,
         dtConfigInfo DtConfig, dtSysInfo MySysInfo, DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd, bool delete )
      {
         string currentFN = "Unknown";
         try
         {
            DirectoryInfo wifiDirInfo = new DirectoryInfo( concatFromFolder );
            FileInfo[] wifiFiles = wifiDirInfo.GetFiles( fromFilenames );
            // No sources means no output file is created, not even one holding only a header.
            if ( wifiFiles.GetLength( 0 ) < 1 )
               return;
            StreamWriter outputFileStream = new StreamWriter( new FileStream( concatTo, FileMode.OpenOrCreate, FileAccess.ReadWrite ), System.Text.Encoding.UTF8 );
            outputFileStream.AutoFlush = true;
            outputFileStream.WriteLine( "[VersionDate]" );
            outputFileStream.WriteLine( "{0}", DtConfig.VersionDate.ToString( @"MM\/dd\/yyyy HH\:mm\:ss" ) );
            HeaderSave openHeaderObj = new HeaderSave( outputFileStream );
            openHeaderObj.WriteHeaderStream( DtConfig, MySysInfo, devCollected, RequestedIntervalStart, RequestedIntervalEnd );
            foreach ( FileInfo file in wifiFiles )
            {
               currentFN = file.Name;
               StreamReader inputFileStream = file.OpenText();
               if ( inputFileStream != null )
               {
                  while ( !inputFileStream.EndOfStream )
                     outputFileStream.WriteLine( inputFileStream.ReadLine() );
                  inputFileStream.Close();
               }
            }
            outputFileStream.Close();
            if ( delete )
            {
               foreach ( FileInfo file in wifiFiles )
               {
                  //Delete the individual source files
                  file.Delete();
               }
            }
         }
         catch ( Exception e )
         {
            globalData.addmsg( "Warning: Exception while concatenating tdt files. Src: <" + currentFN + ">; Dst:<" + concatTo + ">: " + e.Message );
         }
      }

      //Move Summary file to Upload Folder.
      void MoveToUpload( string tdtFile, string tdtFileName, dtConfigInfo DtConfig )
      {
         try
         {
            // A missing source, as after a failed or skipped write, returns without logging.
            if ( ! File.Exists( tdtFile ) )
               return;
            DirectoryInfo uploadDir = new DirectoryInfo( DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR );
            if ( ! uploadDir.Exists )
               uploadDir.Create();
            // File.Move fails when a file of that name is already in the upload folder; the catch
            // logs it, and the summary stays in the working directory.
            File.Move( tdtFile, DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + tdtFileName );
         }
         catch ( Exception e )
         {
            globalData.addmsg( "Warning: Exception moving tdt Summary file: <" + tdtFile + "> to file: <" + DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\" + tdtFileName + ">. Exception: <" + e.Message + ">." );
         }
      }
   }
}

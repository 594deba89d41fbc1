/*
 * Reads upload report files (.tdt and .plist) from the UpldReports folder under VCPathManager's
 * data folder path, cuts their text into bracketed sections and logs each data line as a metric
 * through MetricsController.LogItem. CollectInfoFromTdt and CollectInfoFromPlist are the entry
 * points: they pick the files, read each one whole into a string and pass it to a per-profile
 * Record...File method. Those methods split multi-record files from the last record marker
 * backwards. From each record they take a header value and start/end times, then hand section
 * slices to RecordCommonTdtContent or RecordWifiContent, which log one entry per data line. No
 * state is kept between calls; every method works on local strings and builds its own
 * BaseMetricEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Management;
using System.IO;

using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.APIs;
using MiteVelToolkit.Metrics;

namespace IntelMonitorBL
{   
    /// <summary>
    /// The class has no fields, so calls do not depend on one another. Nothing here deletes, moves
    /// or marks a processed file, so calling a Collect method twice logs the same files twice.
    /// </summary>
    public class CollectIntelFilesDataByVI
    {
        /// <summary>
        /// Returns true only when the UpldReports folder exists and every matching file was read
        /// and recorded without an exception. A missing folder returns false, and so does any
        /// exception. Entries logged before an exception stay logged. profileName picks both which
        /// files are read and which parser runs on them.
        /// </summary>
        public bool CollectInfoFromTdt(string profileName)
        {
            bool result = false;
            try
            {
                // The folder is built with a literal backslash separator under the data folder
                // path. Both Collect methods use the same folder.
                string uploadReportFolder = string.Format(@"{0}\UpldReports", VCPathManager.IntelDataFolderPath);
                if (Directory.Exists(uploadReportFolder))
                {
                    // Directory.GetFiles returns full paths. The Contains test below therefore
                    // matches profileName anywhere in the path, directory names included, and the
                    // match is case-sensitive.
                    string[] uploadFiles = Directory.GetFiles(uploadReportFolder, @"*.tdt");
                    string fileContent = string.Empty;
                    // Every file whose path matches is parsed in turn. If two files match, both
                    // are logged with the same profile name.
                    foreach (string fileName in uploadFiles)
                    {
                        //Find the specific proflie file
                        if (fileName.Contains(profileName))
                        {
                            // The whole file is read into memory and the reader is disposed before
                            // any parsing starts. A read failure drops into the catch below.
                            using (StreamReader streamReader = new StreamReader(fileName))
                            {
                                fileContent = streamReader.ReadToEnd();
                            }

                            // string.Equals here is ordinal and case-sensitive, so a profile such
                            // as "scp" falls through to the final else and RecordCommonTDTFile.
                            if (profileName.Equals("SCP"))
                            {
                                RecordSCPFile(fileContent);
                            }
                            else if (profileName.Equals("WIFI"))
                            {
                                RecordWifiFile(fileContent);
                            }
                            else if (profileName.Equals("THERM"))
                            {
                                // A THERM file that contains [TemperatureTargetData] anywhere uses
                                // the HeaderV5-separated layout read by RecordThermFile. Without
                                // that tag the file is split on [VersionDate] by
                                // RecordCommonTDTFile, which then sends each THERM record to
                                // RecordThermInfo.
                                int thermIDIndex = fileContent.IndexOf("[TemperatureTargetData]");
                                if (thermIDIndex == -1)
                                {
                                    RecordCommonTDTFile(profileName, fileContent);
                                }
                                else
                                {
                                    RecordThermFile(fileContent);
                                }
                            }
                            else if (profileName.Equals("BATT"))
                            {
                                // BATT works the same way: [AC_DC_TOD] anywhere in the file
                                // selects RecordBattFile. Otherwise RecordCommonTDTFile splits the
                                // file on [VersionDate] and sends each record to RecordBattInfo.
                                int batteryIDIndex = fileContent.IndexOf("[AC_DC_TOD]");
                                if (batteryIDIndex == -1)
                                {
                                    RecordCommonTDTFile(profileName, fileContent);
                                }
                                else
                                {
                                    RecordBattFile(fileContent);
                                }  
                            }
                            else
                            {
                                // Any other profile, for example FGND, takes the [VersionDate]
                                // path. Inside it only FGND and THERM have their own record
                                // parser; every other name is parsed by RecordBattInfo.
                                RecordCommonTDTFile(profileName, fileContent);
                            }
                        }
                    }

                    // This is set after the loop has finished, so the method also returns true
                    // when the folder holds no .tdt file matching the profile.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The exception object is not used. The only signal a caller gets is the false
                // result.
                result = false;
            }           

            return result;
        }

        /// <summary>
        /// Parses a file made of records that each begin with [VersionDate]. It first logs three
        /// header fields of the first record. Then it walks the records from the last one back,
        /// passing each to the parser picked by profileName. The first header value (coreMaxTemp)
        /// is passed to every record parser as its serialNum argument.
        /// </summary>
        private void RecordCommonTDTFile(string profileName, string fileContent)
        {
            int lastIndex = 0;
            string validContent = fileContent;
            string eachRecordContent = string.Empty;
            string coreMaxTemp = string.Empty;
            string headRecordContent = string.Empty;

            // The search starts at index 1, so a tag at position 0 is skipped and this finds the
            // second [VersionDate]. The header of the first record lies before it. The length
            // guard is needed because IndexOf with a start index of 1 throws on an empty string.
            int dateBeginIndex = validContent.Length > 0 ? validContent.IndexOf("[VersionDate]", 1) : -1;
            int headBeginIndex = validContent.IndexOf("[HeaderV5]");
            //Check the logic of meta data
            if (headBeginIndex != -1 && dateBeginIndex != -1 && headBeginIndex < dateBeginIndex)
            {
                // Example: with [HeaderV5] at 30 and the second [VersionDate] at 200, this takes
                // the 170 characters from 30 up to, but not including, 200.
                headRecordContent = validContent.Substring(headBeginIndex, dateBeginIndex - headBeginIndex);
                string[] headContentArray = headRecordContent.Split('\n');
                if (headContentArray.Length > 1)
                {
                    // The text after the first ']' and before any second ']' on the tag line is
                    // taken as the comma-separated header key list.
                    string headFisrtLine = headContentArray[0].Split(']')[1];
                    string[] headMetaKeySplit = headFisrtLine.Split(',');
                    // The values are on the line right after the tag line, in the same comma order
                    // as the keys.
                    string[] headMetaValueSplit = headContentArray[1].Split(',');

                    // The keys must be at least three, because exactly the first three key/value
                    // pairs are logged below.
                    if (headMetaKeySplit.Length > 2)
                    {
                        // The first header value is kept and later passed to each record parser as
                        // the serialNum argument.
                        coreMaxTemp = headMetaValueSplit[0];

                        string serverVersion = VCCommonFunc.Instance.GetBuildVersion();

                        for (int i = 0; i < 3; i++)
                        {
                            // This uses the LogItem overload that takes an ApplicationIDEnum and
                            // separate strings, not a BaseMetricEntry. Each call logs one key with
                            // its value as the only extension.
                            MetricsController.LogItem(ApplicationIDEnum.MITEVELONLINE_HEALTH, serverVersion, profileName, "Header", headMetaKeySplit[i], new string[] { headMetaValueSplit[i] });
                        }

                    }
                }
            }

            //Get the last version content
            lastIndex = validContent.LastIndexOf("[VersionDate]");
            // The loop walks the file backwards. Example: in a 300-character file with tags at 0,
            // 120 and 210, the first pass takes 210..298, the second 120..208 and then stops,
            // because the remaining tag is at 0 and the condition needs lastIndex > 0.
            while (lastIndex > 0 && lastIndex < validContent.Length)
            {
                // The slice runs from the tag to the end of the remaining text minus its final
                // character.
                eachRecordContent = validContent.Substring(lastIndex, validContent.Length - lastIndex - 1);
                // Cutting the text off at this tag makes the next LastIndexOf find the record
                // before it, so records are handed on in last-to-first order.
                validContent = validContent.Substring(0, lastIndex);

                // Records are parsed by RecordFgndExeInfo for FGND, RecordThermInfo for THERM and
                // RecordBattInfo for every other name.
                if (profileName.Equals("FGND"))
                {
                    RecordFgndExeInfo(profileName, eachRecordContent, coreMaxTemp);
                }
                else if (profileName.Equals("THERM"))
                {
                    RecordThermInfo(profileName, eachRecordContent, coreMaxTemp);
                }
                else
                {
                    RecordBattInfo(profileName, eachRecordContent, coreMaxTemp);
                }
               
                lastIndex = validContent.LastIndexOf("[VersionDate]");
            }
        }

        /// <summary>
        /// Logs one section slice. The first line is the section tag followed by its column keys;
        /// each later line is one row. The keys become Result, serialNum becomes Action, and each
        /// row is logged as the single extension key of an entry with NoAgg aggregation, Value 1
        /// and the given start and end ticks.
        /// </summary>
        private void RecordCommonTdtContent(string profileName, string recordContent, string serialNum, DateTime dtStart, DateTime dtEnd, bool isNewBuildVersion = false)
        {
            // The slice is split on '\n' only, so each line still carries any character that came
            // before the newline.
            string[] thermHeadArray = recordContent.Split('\n');
            string thermKeys = thermHeadArray[0];
            if (thermKeys.Length > 1)
            {
                // The last character of the tag line is removed first. Then the text between the
                // first and second ']' is kept. Example: "[FgndExeTime]Exe,Secs\r" becomes
                // "Exe,Secs".
                thermKeys = thermKeys.Remove(thermKeys.Length - 1);
                thermKeys = thermKeys.Split(']')[1];
            }

            string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
            // With isNewBuildVersion set, Area is the fixed "8.4.4" instead of the value from
            // GetBuildVersion.
            if (isNewBuildVersion)
            {
                serverVersion = "8.4.4";
            }
            // One entry is built and then changed before each LogItem call. Only ExtensionKeys
            // differs between the rows of one section.
            BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
            {
                NewApplicationID = "PELVOVAN Care D",
                Area = serverVersion,
                Function = profileName,
                Action = serialNum,
                Result = thermKeys,
                StartTicks = dtStart.Ticks,
                EndTicks = dtEnd.Ticks,
                AggregationType = AggregationType.NoAgg,
                Value = 1
            };

            List<string> extensionList = new List<string>();
            // Index 0 is the tag line, so rows start at index 1.
            for (int i = 1; i < thermHeadArray.Length; i++)
            {
                // Lines of zero or one character, such as the empty piece after a final '\n', are
                // skipped. Every other row loses its last character before it is logged.
                if (thermHeadArray[i].Length > 1)
                {
                    string thermValues = thermHeadArray[i].Remove(thermHeadArray[i].Length - 1);
                    // The same list instance is cleared and refilled for each row, then assigned
                    // again to ExtensionKeys.
                    extensionList.Clear();
                    extensionList.Add(thermValues);
                    baseMetricEntry.ExtensionKeys = extensionList;
                    MetricsController.LogItem(baseMetricEntry, false);
                }
            }
        }

        /// <summary>
        /// Same folder and same result rules as CollectInfoFromTdt: true only when the folder
        /// exists and no exception occurred, false otherwise. Every .plist file in the folder is
        /// processed, with no name filter.
        /// </summary>
        public bool CollectInfoFromPlist()
        {
            bool result = false;
            try
            {
                string uploadReportFolder = string.Format(@"{0}\UpldReports", VCPathManager.IntelDataFolderPath);
                if (Directory.Exists(uploadReportFolder))
                {
                    string[] uploadFiles = Directory.GetFiles(uploadReportFolder, @"*.plist");
                    string fileContent = string.Empty;
                    foreach (string fileName in uploadFiles)
                    {
                        // The file is read whole and the reader is closed before parsing. An
                        // exception in any file ends the loop and returns false.
                        using (StreamReader streamReader = new StreamReader(fileName))
                        {
                            fileContent = streamReader.ReadToEnd();
                        }
                        RecordplistFile(fileContent);
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Splits a plist upload into the part up to "&lt;/header&gt;" and the body after it. The
        /// header is logged first, because it yields the columns and serialNum values that label
        /// every body row.
        /// </summary>
        private void RecordplistFile(string fileContent)
        {
            string headContent = string.Empty;
            string multilplistContent = string.Empty;
            // "</header>" is 9 characters long. The guard needs at least 11 characters from the
            // tag onwards so the body slice below has a length of zero or more. If the tag is
            // missing, both parts stay empty.
            int aa_index = fileContent.IndexOf("</header>");
            if (aa_index != -1 && fileContent.Length > aa_index + 10)
            {
                // Example: with the tag at 40, the header is characters 0..48, ending with '>'.
                headContent = fileContent.Substring(0, aa_index + 9);
                // The body starts one character after the tag (at 50 in the example above), which
                // skips the character that follows it. The body also drops the file's final
                // character.
                multilplistContent = fileContent.Substring(aa_index + 10, fileContent.Length - aa_index - 11);
            }

            string columnName = string.Empty;
            string serialNum = string.Empty;
            // The header is parsed first because the ref arguments it fills become the Result and
            // Action of every body row.
            RecordplistHeadInfo(headContent, ref columnName, ref serialNum);
            RecordplistProcessInfo(columnName, serialNum, multilplistContent);
        }
        /// <summary>
        /// Parses "key=value" lines. columns and serialNum come back through the ref parameters.
        /// Every other key except dailyHeader is logged as its own entry, with the key as Result
        /// and the value as the extension.
        /// </summary>
        private void RecordplistHeadInfo(string headContent, ref string columnsName, ref string serialNum)
        {
            string[] headString = headContent.Split('\n');

            string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
            
            List<string> extensionList = new List<string>();
            BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
            {
                NewApplicationID = "PELVOVAN Care D",
                Area = serverVersion,
                Function = "plist",
                Action = "Header"
            };

            foreach (string item in headString)
            {
                // Split('=') makes split[1] the text between the first and the second '='. Lines
                // without '=' are ignored.
                string[] split = item.Split('=');
                if (split.Length > 1)
                {
                    //"The format of header in plist file include : ver dtime columns serialNum compilerFlags flavor "
                    //We only need columns and serialNum for logging from V6A
                    if (split[0].Equals("dailyHeader"))
                    {
                        continue;
                    }
                    else if (split[0].Equals("columns"))
                    {
                        // The columns line is not logged here. Its value becomes the Result of
                        // every body row in RecordplistProcessInfo.
                        columnsName = split[1];
                    }
                    else if (split[0].Equals("serialNum"))
                    {
                        // serialNum is both kept for the body rows and logged as a header entry.
                        serialNum = split[1];
                        baseMetricEntry.Result = split[0];
                        extensionList.Clear();
                        extensionList.Add(split[1]);
                        baseMetricEntry.ExtensionKeys = extensionList;
                        MetricsController.LogItem(baseMetricEntry, false);
                    }
                    else
                    {
                        baseMetricEntry.Result = split[0];
                        extensionList.Clear();
                        extensionList.Add(split[1]);
                        baseMetricEntry.ExtensionKeys = extensionList;
                        MetricsController.LogItem(baseMetricEntry, false);
                    }
                }

            }
        }

        /// <summary>
        /// Logs each body line as one entry under the columns and serialNum values from the header.
        /// A line containing "pList" sets the start and end ticks used by the rows that follow it,
        /// until the next such line changes them.
        /// </summary>
        private void RecordplistProcessInfo(string columnsName, string serialNum, string processContent)
        {
            string[] processLine = processContent.Split('\n');
            string startTime = string.Empty;
            string endTime = string.Empty;
            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;

            // The Area for plist body rows is this fixed string, not the value from
            // GetBuildVersion.
            string parameter = "8.4.4";
            
            List<string> extensionList = new List<string>();
            BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
            {
                NewApplicationID = "PELVOVAN Care D",
                Area = parameter,
                Function = "plist",
                Action = serialNum,
                Result = columnsName,
                AggregationType = AggregationType.NoAgg,
                Value = 1
            };
             

            foreach (string str in processLine)
            {
                // This check must come before the "pList" check below, because "/pList" also
                // contains "pList" and would otherwise be read as a time line.
                if(str.Contains("/pList"))
                {
                    //the end of process content
                    continue;
                }
                //UTC time ,local time
                if (str.Contains("pList"))
                {
                    //$pLIst:63607218536760935,0;
                    int beginIndex = str.IndexOf(":");
                    // The text after the first ':' is taken without its last character. Example:
                    // "$pList:100,200,0;" gives "100,200,0". With no ':' at all, IndexOf returns
                    // -1 and the whole line minus its last character is used.
                    string timeValue = str.Substring(beginIndex + 1, str.Length - beginIndex - 2);
                    if (!string.IsNullOrEmpty(timeValue))
                    {
                        string[] str1 = timeValue.Split(',');//63607218536760935,0
                        // More than two comma fields are needed. Only the first two are read, as
                        // the start and end tick counts.
                        if (str1.Length > 2)
                        {
                            //Using UTC time
                            startTime = timeValue.Split(',')[0];
                            endTime = timeValue.Split(',')[1];
                            // When TryParse fails, the out value becomes 0, so the ticks become 0.
                            long startTicks;
                            long endTicks;
                            long.TryParse(startTime, out startTicks);
                            long.TryParse(endTime, out endTicks);

                            // The ticks stay on the shared entry, so every following body line is
                            // logged with them until the next time line. Rows before the first
                            // time line carry whatever ticks the new entry started with.
                            baseMetricEntry.StartTicks = startTicks;
                            baseMetricEntry.EndTicks = endTicks;
                        }
                    }
                    continue;
                }

                //Process content
                {
                    // Every line that is not a marker is logged, blank lines included. An empty
                    // body still splits into one empty line, which is logged.
                    extensionList.Clear();
                    extensionList.Add(str);
                    baseMetricEntry.ExtensionKeys = extensionList;

                    MetricsController.LogItem(baseMetricEntry,false);
                }

            }
        }

        /// <summary>
        /// Cuts an SCP file into sections, working from its end towards its start. Then it logs the
        /// version line and the header fields. The first header value and the start and end times
        /// are passed to the S-, C- and P-state parsers.
        /// </summary>
        private void RecordSCPFile(string fileContent)
        {
            string validContent = fileContent;
            string sState = string.Empty;
            string cState = string.Empty;
            string pState = string.Empty;
            string headState = string.Empty;
            int index = 0;
            //[Header] [SStatesEvents] [PStateHistograms] [CStateHistograms]
            index = validContent.IndexOf("[SStatesEvents]");
            if (index != -1 && index < validContent.Length)
            {
                // Example: with [SStatesEvents] at 500 in 900 characters, sState is 500..898 and
                // the remaining text becomes 0..499. Each later section is likewise cut to the end
                // of the remaining text minus its last character.
                sState = validContent.Substring(index, validContent.Length - index - 1);
                validContent = validContent.Substring(0, index);
            }

            index = validContent.IndexOf("[PStateHistograms]");
            if (index != -1 && index < validContent.Length)
            {
                pState = validContent.Substring(index, validContent.Length - index - 1);
                validContent = validContent.Substring(0, index);
            }

            index = validContent.IndexOf("[CStateAverages]");
            if (index != -1 && index < validContent.Length)
            {
                cState = validContent.Substring(index, validContent.Length - index - 1);
                validContent = validContent.Substring(0, index);
            }

            index = validContent.IndexOf("[Header]");
            if (index != -1 && index < validContent.Length)
            {
                headState = validContent.Substring(index, validContent.Length - index - 1);
                validContent = validContent.Substring(0, index);
            }

            //Get the version
            string[] versionArray = validContent.Split('\n');
            if (versionArray.Length > 1)
            {
                string versionValue = versionArray[1];
                if (versionValue.Length > 1)
                {
                    versionValue = versionValue.Remove(versionValue.Length - 1);
                }
                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = "SCP",
                    Action = "VersionDate",
                    Result = versionValue
                };
                MetricsController.LogItem(baseMetricEntry, false);

            }

            {
                //Get the headInfo and save it as common columns for scp uploading metrics
                string saveMetaData = string.Empty;
                string startTime = string.Empty;
                string endTime = string.Empty;
                DateTime start = DateTime.UtcNow;
                DateTime end = DateTime.UtcNow;

                string[] headArray = headState.Split('\n');
                if (headArray.Length > 2)
                {
                    string headMetaKeys = headArray[1].Remove(headArray[1].Length - 1);
                    string headMetaValues = headArray[2].Remove(headArray[2].Length - 1);
                    string[] headMetaKeySplit = headMetaKeys.Split(',');
                    string[] headMetaValueSplit = headMetaValues.Split(',');

                    {
                        string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                        List<string> extensionList = new List<string>();
                        BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                        {
                            NewApplicationID = "PELVOVAN Care D",
                            Area = serverVersion,
                            Function = "SCP",
                            Action = "Header"
                        };

                        // The last two keys are not logged as header fields. Example: keys
                        // "A,B,Start,End" log only A and B; the last two values are read as the
                        // start and end times below.
                        for (int i = 0; i < headMetaKeySplit.Length - 2; i++)
                        {
                            baseMetricEntry.Result = headMetaKeySplit[i];
                            extensionList.Clear();
                            extensionList.Add(headMetaValueSplit[i]);
                            baseMetricEntry.ExtensionKeys = extensionList;

                            MetricsController.LogItem(baseMetricEntry, false);
                        }

                        //Save meta data 
                        saveMetaData = headMetaValueSplit[0];

                        // The last two values are parsed as dates. When DateTime.TryParse fails,
                        // it sets the out value to DateTime.MinValue.
                        startTime = headMetaValueSplit[headMetaValueSplit.Length - 2];
                        endTime = headMetaValueSplit[headMetaValueSplit.Length - 1];

                        DateTime.TryParse(startTime, out start);
                        DateTime.TryParse(endTime, out end);
                    }
                }
                // When the header is missing or has fewer than three lines, the serial stays empty
                // and both times stay at the UtcNow values set above.
                RecordSState(sState, saveMetaData, start, end);
                RecordCPState(cState, saveMetaData, start, end);
                // The P-state section has the same layout as the C-state one (tag line, column
                // line, rows), so the same parser is used.
                RecordCPState(pState, saveMetaData, start, end);

            }
        }

        private void RecordSState(string sState, string serialNum, DateTime start, DateTime end)
        {
            string[] sStateArray = sState.Split('\n');
            // These column names are written here rather than read from the file, so the rows are
            // labelled the same way whatever the section's own text says.
            string sStateColumns = "Local DownTime,Local UpTime,UTC DownTimestamp(FileTime format),UTC UpTimestamp(FileTime format),DownType";

            string parameter2 = VCCommonFunc.Instance.GetBuildVersion();
            List<string> extensionList = new List<string>();
            BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
            {
                NewApplicationID = "PELVOVAN Care D",
                Area = parameter2,
                Function = "SCP",
                Action = serialNum,
                Result = sStateColumns,
                AggregationType = AggregationType.NoAgg,
                StartTicks = start.Ticks,
                EndTicks = end.Ticks,
                Value = 1
            };

            // Unlike RecordCommonTdtContent, rows of zero or one character are logged too,
            // unchanged. Longer rows lose their last character.
            for (int i = 1; i < sStateArray.Length; i++)
            {
                string extractValues = sStateArray[i];
                if (extractValues.Length > 1)
                {
                    extractValues = extractValues.Remove(extractValues.Length - 1);
                }
                extensionList.Clear();
                extensionList.Add(extractValues);
                baseMetricEntry.ExtensionKeys = extensionList;

                MetricsController.LogItem(baseMetricEntry, false);
            }
        }

        private void RecordCPState(string cStateContent, string serialNum, DateTime start, DateTime end)
        {
            string[] cStateArray = cStateContent.Split('\n');
            string cStateColumns = string.Empty;
            string extractValues = string.Empty;

            // get the columns  [CStateHistograms]  [PStateHistograms]
            if (cStateArray.Length > 1)
            {
                // With a single-line or empty section the column list stays empty, and the loop
                // below logs nothing.
                cStateColumns = cStateArray[1];
                if (cStateColumns.Length > 1)
                {
                    cStateColumns = cStateColumns.Remove(cStateColumns.Length - 1);
                }
            }

            string parameter2 = VCCommonFunc.Instance.GetBuildVersion();
            List<string> extensionList = new List<string>();
            BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
            {
                NewApplicationID = "PELVOVAN Care D",
                Area = parameter2,
                Function = "SCP",
                Action = serialNum,
                Result = cStateColumns,
                AggregationType = AggregationType.NoAgg,
                StartTicks = start.Ticks,
                EndTicks = end.Ticks,
                Value = 1
            };


            //Record the values from c0 to c7 and p0 to 09.
            for (int i = 2; i < cStateArray.Length; i++)
            {
                extractValues = cStateArray[i];
                if (extractValues.Length > 1)
                {
                    extractValues = extractValues.Remove(extractValues.Length - 1);
                }
                extensionList.Clear();
                extensionList.Add(extractValues);
                baseMetricEntry.ExtensionKeys = extensionList;

                MetricsController.LogItem(baseMetricEntry, false);
            }
        }
        /// <summary>
        /// Parses one FGND record. It logs its version line, reads the start and end times from the
        /// HeaderV5 header, and logs the sections from [FgndExeWinSize] on through
        /// RecordCommonTdtContent.
        /// </summary>
        private void RecordFgndExeInfo(string profileName, string fgndContent, string serialNum)
        {
            int endExeIndex = fgndContent.IndexOf("[HeaderV5]");
            if (endExeIndex != -1 && endExeIndex < fgndContent.Length)
            {
                // The version text is everything before [HeaderV5] minus one more character. Its
                // second line, minus its last character, is logged as VersionDate.
                string versionDate = fgndContent.Substring(0, endExeIndex - 1);
                string[] tempContentArray3 = versionDate.Split('\n');

                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = profileName,////Function   FGND
                    Action = "VersionDate",///Action     VersionDate
                    Result = tempContentArray3[1].Remove(tempContentArray3[1].Length - 1),//Result  2-4-2014 Default_0 2 44795 1
                };
                MetricsController.LogItem(baseMetricEntry, false);
            }

            // [FgndExeWinSize] ends the header and begins the first section that is logged.
            int headBeginIndex = fgndContent.IndexOf("[FgndExeWinSize]");

            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;

            //Get the time from head node
            if (endExeIndex != -1 && headBeginIndex != -1 && headBeginIndex < fgndContent.Length)
            {
                // The header spans [HeaderV5] up to [FgndExeWinSize]. Line 1 starts with the start
                // and end times. This is skipped when [HeaderV5] is missing.
                string headMetaData = fgndContent.Substring(endExeIndex, headBeginIndex - endExeIndex);
                string[] headArray = headMetaData.Split('\n');
                string headRecord = headArray[1];
                DateTime.TryParse(headRecord.Split(',')[0], out start);
                DateTime.TryParse(headRecord.Split(',')[1], out end);
            }

            // Without [FgndExeTime] no section is logged at all, even if the header was read.
            int exeTimeBeginIndex = fgndContent.IndexOf("[FgndExeTime]");
            if (exeTimeBeginIndex != -1 && exeTimeBeginIndex < fgndContent.Length)
            {
                //other sections
                int exeTimeToDBeginIndex = fgndContent.IndexOf("[FgndExeTimeToD]");
                if (exeTimeToDBeginIndex != -1 && exeTimeToDBeginIndex < fgndContent.Length)
                {
                    int processAttachIndex = fgndContent.IndexOf("[FgndProcessAttach]");
                  
                    // The slices assume the order [FgndExeWinSize], [FgndExeTime],
                    // [FgndExeTimeToD], [FgndProcessAttach]. Each slice runs from one tag up to
                    // the next, and the last one runs to the end minus one character.
                    string sectionFgndExe = fgndContent.Substring(headBeginIndex, exeTimeBeginIndex - headBeginIndex);
                    string sectionFgndExeTime = fgndContent.Substring(exeTimeBeginIndex, exeTimeToDBeginIndex - exeTimeBeginIndex);
                    string sectionFgndExeTimeToD = fgndContent.Substring(exeTimeToDBeginIndex, processAttachIndex - exeTimeToDBeginIndex);
                    string sectionFgndProcessAttach = fgndContent.Substring(processAttachIndex, fgndContent.Length - processAttachIndex - 1);

                    RecordCommonTdtContent(profileName, sectionFgndExe, serialNum, start, end);

                    RecordCommonTdtContent(profileName, sectionFgndExeTime, serialNum, start, end);

                    // The last two sections are logged with isNewBuildVersion set, so their Area
                    // is the fixed "8.4.4" value.
                    RecordCommonTdtContent(profileName, sectionFgndExeTimeToD, serialNum, start, end, true);

                    RecordCommonTdtContent(profileName, sectionFgndProcessAttach, serialNum, start, end, true);
                }
                else
                {
                  
                    // Without [FgndExeTimeToD], only two sections are logged, and the second runs
                    // from [FgndExeTime] to the end minus one character.
                    string sectionFgndExe = fgndContent.Substring(headBeginIndex, exeTimeBeginIndex - headBeginIndex);
                    string sectionFgndExeTime = fgndContent.Substring(exeTimeBeginIndex, fgndContent.Length - exeTimeBeginIndex - 1);

                    RecordCommonTdtContent(profileName, sectionFgndExe, serialNum, start, end);

                    RecordCommonTdtContent(profileName, sectionFgndExeTime, serialNum, start, end);
                }
            }
        }
        /// <summary>
        /// Parses one THERM record of the [VersionDate] layout. It logs the version line, reads the
        /// times from the header line after [HeaderV5], and logs only the part from
        /// [CoreTempOffsetData] onwards.
        /// </summary>
        private void RecordThermInfo(string profileName, string thermContent, string serialNum)
        {
            //version data
            int headBeginIndex = thermContent.IndexOf("[HeaderV5]");

            if (headBeginIndex != -1 && headBeginIndex < thermContent.Length)
            {
                string versionDate = thermContent.Substring(0, headBeginIndex - 1);
                string[] tempContentArray3 = versionDate.Split('\n');

                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = profileName,
                    Action = "VersionDate",///Action     VersionDate
                    Result = tempContentArray3[1].Remove(tempContentArray3[1].Length - 1),//Result  2-4-2014 Default_0 2 44795 1
                };
                MetricsController.LogItem(baseMetricEntry, false);
            }

            //[CoreTempOffsetData](because there is no use data of [CoreTempOffsetData] in profile,so use this value as the general endindex of the other sections in profile)
            int endIndex = thermContent.IndexOf("[CoreTempOffsetData]");

            // Both times stay at UtcNow unless a header that ends before [CoreTempOffsetData] is
            // found.
            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;

            //Get the time from head node
            if (endIndex!=-1 && headBeginIndex<endIndex)
            {
                string headMetaData = thermContent.Substring(headBeginIndex, endIndex - headBeginIndex);
                string[] headArray = headMetaData.Split('\n');
                string headRecord = headArray[1];
                DateTime.TryParse(headRecord.Split(',')[0], out start);
                DateTime.TryParse(headRecord.Split(',')[1], out end);
            }
           
            if (endIndex != -1 && endIndex < thermContent.Length)
            {
                // This slice runs to the very end of the record. The record itself already lost
                // its last character when RecordCommonTDTFile cut it out.
                string sectionThermCoreTempOffset = thermContent.Substring(endIndex, thermContent.Length - endIndex);
                RecordCommonTdtContent(profileName, sectionThermCoreTempOffset, serialNum, start, end);
            }
        }

        /// <summary>
        /// Parses a THERM file whose records are separated by [HeaderV5]. It logs the version text
        /// in front of the first header and three fields of that first header. Every later header
        /// block is passed, last first, to RecordThermInfoForIntelV6.
        /// </summary>
        private void RecordThermFile(string fileContent)
        {
            int lastIndex = 0;
            int headBeginIndex = 0;
            int preIndex = 0;
            string validContent = fileContent;
            string recordContent = string.Empty;
            string headRecord = string.Empty;
            string historyRecord = string.Empty;

            headBeginIndex = validContent.IndexOf("[HeaderV5]");
            if (headBeginIndex != -1 && headBeginIndex < validContent.Length)
            {
                string versionDate = validContent.Substring(0, headBeginIndex - 1);
                string[] tempContentArray3 = versionDate.Split('\n');

                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = "THERM",
                    Action = "VersionDate",///Action     VersionDate
                    Result = tempContentArray3[1].Remove(tempContentArray3[1].Length - 1),//Result  2-4-2014 Default_0 2 44795 1
                };
                MetricsController.LogItem(baseMetricEntry, false);
            }

            //Record the head info first for further using
            //Get the last similar record index
            preIndex = validContent.IndexOf("[HeaderV5]",headBeginIndex+1);
            if (preIndex != -1 && preIndex < validContent.Length)
            {
                historyRecord = validContent.Substring(headBeginIndex, preIndex - headBeginIndex);
                string[] headContentArray = historyRecord.Split('\n');
                if (headContentArray.Length > 1)
                {
                    string headFisrtLine = headContentArray[0].Split(']')[1];
                    string[] headMetaKeySplit = headFisrtLine.Split(',');
                    string[] headMetaValueSplit = headContentArray[1].Split(',');

                    if (headMetaKeySplit.Length > 2)
                    {
                        // headRecord keeps the empty string when there is only one [HeaderV5] or
                        // the block has fewer than three keys.
                        headRecord = headMetaValueSplit[0];

                        string serverVersion = VCCommonFunc.Instance.GetBuildVersion();

                        for (int i = 0; i < 3; i++)
                        {
                            MetricsController.LogItem(ApplicationIDEnum.MITEVELONLINE_HEALTH, serverVersion, "THERM", "Header", headMetaKeySplit[i], new string[] { headMetaValueSplit[i] });
                        }

                    }
                }
            }

            //Using og version to seprate the history records
            lastIndex = validContent.LastIndexOf("[HeaderV5]");
            // The loop stops when the last remaining [HeaderV5] is the first one in the file, so
            // that first block is used only for the shared header and is never parsed as a record.
            while (lastIndex != -1 && lastIndex != headBeginIndex)
            {
                // Each record runs from its [HeaderV5] to the end of the remaining text minus one
                // character. The text is then cut off at the tag, the same as in
                // RecordCommonTDTFile.
                recordContent = validContent.Substring(lastIndex, validContent.Length - lastIndex - 1);
                RecordThermInfoForIntelV6("THERM", recordContent, headRecord);
                validContent = validContent.Substring(0, lastIndex);
                lastIndex = validContent.LastIndexOf("[HeaderV5]");
            }
        }

        /// <summary>
        /// Parses one HeaderV5 record of the THERM layout. The times come from the header line
        /// before [TemperatureTargetData]. Then the temperature-target, core-offset and
        /// chipset-offset sections are logged, with the first and last of these under the fixed
        /// "8.4.4" Area.
        /// </summary>
        private void RecordThermInfoForIntelV6(string profileName, string thermContent, string serialNum)
        {

            //temperature-target data  (because of the special situation record the section from temperature-target data to core temp offset in thermal tdt file to [Temperature target])
            //[CoreTempOffsetData](because there is no use data of [CoreTempOffsetData] in profile,so use this value as the general endindex of the other sections in profile)
            int beginIndex = thermContent.IndexOf("[TemperatureTargetData]");
            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;

            if (beginIndex != -1 && beginIndex < thermContent.Length)
            {
                //This section use last section's time.
                string tempContent = thermContent.Substring(0, beginIndex);
                string[] valueArray = tempContent.Split('\n');

                //Get the time from head node
                string headMetaData = valueArray[1];
                DateTime.TryParse(headMetaData.Split(',')[0], out start);
                DateTime.TryParse(headMetaData.Split(',')[1], out end);
            }

            int coreBeginIndex = thermContent.IndexOf("[CoreTempOffsetData]");
            // This section is skipped when [TemperatureTargetData] is missing.
            if (beginIndex != -1 && coreBeginIndex!=-1 && beginIndex<coreBeginIndex)
            {
                // The temperature-target section ends at [CoreTempOffsetData], so it includes
                // everything between the two tags.
                string sectionMaxTempData = thermContent.Substring(beginIndex, coreBeginIndex - beginIndex);

                RecordCommonTdtContent(profileName, sectionMaxTempData, serialNum, start, end, true);  
            }

            int chipSetOffsetIndex = thermContent.IndexOf("[ChipsetTempOffsetData]");
            // A missing [ChipsetTempOffsetData] gives -1, which makes the comparison false, so the
            // core-offset section is then skipped.
            if (coreBeginIndex != -1 && coreBeginIndex < chipSetOffsetIndex)
            {
                string sectionMaxCorTempOffset = thermContent.Substring(coreBeginIndex, chipSetOffsetIndex - coreBeginIndex);

                RecordCommonTdtContent(profileName, sectionMaxCorTempOffset, serialNum, start, end);
            }

            
            if (chipSetOffsetIndex != -1 && chipSetOffsetIndex < thermContent.Length)
            {
                string sectionMaxChipOffset = thermContent.Substring(chipSetOffsetIndex, thermContent.Length - chipSetOffsetIndex-1);
                // RecordCommonTdtContent removes one trailing character from each row. The slice
                // already dropped the record's final character, so the appended "\r" gives the
                // last row a character to lose instead.
                sectionMaxChipOffset += "\r";

                RecordCommonTdtContent(profileName, sectionMaxChipOffset, serialNum, start, end, true);
            }
           
        }

        /// <summary>
        /// Same layout and flow as RecordThermFile, with "BATT" as the function name. Records after
        /// the first [HeaderV5] are passed, last first, to RecordBattInfo, each with the first
        /// value of the first header.
        /// </summary>
        private void RecordBattFile(string fileContent)
        {
            int lastIndex = 0;
            int headBeginIndex = 0;
            int preIndex = 0;
            string validContent = fileContent;
            string recordContent = string.Empty;
            string headRecord = string.Empty;
            string historyRecord = string.Empty;

            headBeginIndex = validContent.IndexOf("[HeaderV5]");
            if (headBeginIndex != -1 && headBeginIndex < validContent.Length)
            {
                string versionDate = validContent.Substring(0, headBeginIndex - 1);
                string[] tempContentArray3 = versionDate.Split('\n');

                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = "BATT",
                    Action = "VersionDate",///Action     VersionDate
                    Result = tempContentArray3[1].Remove(tempContentArray3[1].Length - 1),//Result  2-4-2014 Default_0 2 44795 1
                };
                MetricsController.LogItem(baseMetricEntry, false);
            }

            //Record the head info first for further using
            //Get the last similar record index
            preIndex = validContent.IndexOf("[HeaderV5]", headBeginIndex + 1);
            if (preIndex != -1 && preIndex < validContent.Length)
            {
                // The first header block ends at the second [HeaderV5]. Its first three keys and
                // values are logged, and its first value becomes headRecord.
                historyRecord = validContent.Substring(headBeginIndex, preIndex - headBeginIndex);
                string[] headContentArray = historyRecord.Split('\n');
                if (headContentArray.Length > 1)
                {
                    string headFisrtLine = headContentArray[0].Split(']')[1];
                    string[] headMetaKeySplit = headFisrtLine.Split(',');
                    string[] headMetaValueSplit = headContentArray[1].Split(',');

                    if (headMetaKeySplit.Length > 2)
                    {
                        headRecord = headMetaValueSplit[0];

                        string serverVersion = VCCommonFunc.Instance.GetBuildVersion();

                        for (int i = 0; i < 3; i++)
                        {
                            MetricsController.LogItem(ApplicationIDEnum.MITEVELONLINE_HEALTH, serverVersion, "BATT", "Header", headMetaKeySplit[i], new string[] { headMetaValueSplit[i] });
                        }

                    }
                }
            }

            //Using a record condition as the version to seperation
            lastIndex = validContent.LastIndexOf("[HeaderV5]");
            // This has the same stop rule as RecordThermFile: the block that starts at the first
            // [HeaderV5] is never passed on as a record.
            while (lastIndex != -1 && lastIndex != headBeginIndex)
            {
                recordContent = validContent.Substring(lastIndex, validContent.Length - lastIndex - 1);
                RecordBattInfo("BATT", recordContent, headRecord);
                validContent = validContent.Substring(0, lastIndex);
                lastIndex = validContent.LastIndexOf("[HeaderV5]");
            }
        }

        /// <summary>
        /// Parses one battery record. It logs the version line when one comes before [HeaderV5],
        /// reads the times from the header, and logs the sections from [Power-BattCycles] on. Which
        /// sections are logged depends on which tags are present.
        /// </summary>
        private void RecordBattInfo(string profileName, string battContent, string serialNum)
        {
            //version data
            int endIndex = battContent.IndexOf("[HeaderV5]");

            // The endIndex != 0 test matters because records from RecordBattFile begin with
            // [HeaderV5] at position 0 and have no version text. Records from RecordCommonTDTFile
            // begin with [VersionDate], so their version line is logged.
            if (endIndex != -1 && endIndex != 0 && endIndex < battContent.Length)
            {
                string versionDate = battContent.Substring(0, endIndex - 1);
                string[] tempContentArray3 = versionDate.Split('\n');

                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = profileName,
                    Action = "VersionDate",///Action     VersionDate
                    Result = tempContentArray3[1].Remove(tempContentArray3[1].Length - 1),//Result  2-4-2014 Default_0 2 44795 1
                };
                MetricsController.LogItem(baseMetricEntry, false);
            }

            // [Power-BattCycles] ends the header slice and also begins the first logged section.
            int fleshBattightBriIndex = battContent.IndexOf("[Power-BattCycles]");

            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;
            if (fleshBattightBriIndex != -1 && endIndex < fleshBattightBriIndex)
            {
                string fleshBattightBriContent = battContent.Substring(endIndex, fleshBattightBriIndex - endIndex);
                string[] tempContentArray2 = fleshBattightBriContent.Split('\n');
                string flashRecord = tempContentArray2[1];
                DateTime.TryParse(flashRecord.Split(',')[0], out start);
                DateTime.TryParse(flashRecord.Split(',')[1], out end);
            }

            {
                int sysChargeDischarIndex = battContent.IndexOf("[SystemChargeDischarge]");

                string sysChargeDischarContent = string.Empty;
                // The first section runs from [Power-BattCycles] up to [SystemChargeDischarge].
                if (sysChargeDischarIndex != -1 && fleshBattightBriIndex < sysChargeDischarIndex)
                {
                    sysChargeDischarContent = battContent.Substring(fleshBattightBriIndex, sysChargeDischarIndex - fleshBattightBriIndex);
                    RecordCommonTdtContent(profileName, sysChargeDischarContent, serialNum, start, end);
                }


                //[Brightness]  [AC_DC_TOD]   [BatteryInformation]    [AC_DC_Events]
                int brightnessIndex = battContent.IndexOf("[Brightness]");
                // Everything after this needs [Brightness]. Without it, only the first section is
                // logged.
                if (brightnessIndex != -1 && sysChargeDischarIndex < brightnessIndex)
                {
                    // [AC_DC_TOD] picks between two layouts. With it, the tail is cut into
                    // brightness, time-of-day, battery-information and event sections; without it,
                    // everything from [Brightness] on is logged as one slice.
                    int batteryTODIndex = battContent.IndexOf("[AC_DC_TOD]");
                    if (batteryTODIndex != -1 && batteryTODIndex < battContent.Length)
                    {
                        // The slice starting at [SystemChargeDischarge] runs up to [Brightness]
                        // and is logged under the first layout.
                        string brightnessContent = battContent.Substring(sysChargeDischarIndex, brightnessIndex - sysChargeDischarIndex);
                        RecordCommonTdtContent(profileName, brightnessContent, serialNum, start, end);

                        string battTODContent = battContent.Substring(brightnessIndex, batteryTODIndex - brightnessIndex);
                        RecordCommonTdtContent(profileName, battTODContent, serialNum, start, end);

                        int battInfoIndex = battContent.IndexOf("[BatteryInformation]");
                        string battInfoContent = string.Empty;
                        if (battInfoIndex != -1 && battInfoIndex < battContent.Length)
                        {
                            // The time-of-day section runs from [AC_DC_TOD] to
                            // [BatteryInformation] and is logged under the fixed "8.4.4" Area.
                            battInfoContent = battContent.Substring(batteryTODIndex, battInfoIndex - batteryTODIndex);
                            RecordCommonTdtContent(profileName, battInfoContent, serialNum, start, end, true);
                        }


                        int battACDCEvenIndex = battContent.IndexOf("[AC_DC_Events]");
                        if (battACDCEvenIndex != -1 && battACDCEvenIndex < battContent.Length)
                        {
                            // This slice is skipped when [BatteryInformation] was not found.
                            if (battInfoIndex != -1)
                            {
                                string battInfoACDCEvenContent = battContent.Substring(battInfoIndex, battACDCEvenIndex - battInfoIndex);
                                RecordCommonTdtContent(profileName, battInfoACDCEvenContent, serialNum, start, end, true);
                            }

                            // The events section runs to the end of the record minus one character
                            // and is also logged under the fixed Area.
                            string battACDCEvenContent = battContent.Substring(battACDCEvenIndex, battContent.Length - battACDCEvenIndex - 1);
                            RecordCommonTdtContent(profileName, battACDCEvenContent, serialNum, start, end, true);
                        }
                    }
                    else
                    {
                        // In the layout without [AC_DC_TOD], the slice from
                        // [SystemChargeDischarge] to [Brightness] is logged the same way as in the
                        // first layout.
                        string brightnessContent = battContent.Substring(sysChargeDischarIndex, brightnessIndex - sysChargeDischarIndex);
                        RecordCommonTdtContent(profileName, brightnessContent, serialNum, start, end);

                        // The rest of the record, from [Brightness] to the end minus one
                        // character, is logged as one section with the current build version as
                        // Area.
                        string battACDCTodContent = battContent.Substring(brightnessIndex, battContent.Length - brightnessIndex - 1);
                        RecordCommonTdtContent(profileName, battACDCTodContent, serialNum, start, end);
                    }
                }
            }
        }
        /// <summary>
        /// Splits a WIFI file on [VersionDate] and passes each record, last first, to
        /// RecordWifiInfo. Any text before the first tag is never parsed.
        /// </summary>
        private void RecordWifiFile(string fileContent)
        {
            int lastIndex = 0;
            string validContent = fileContent;
            string eachRecordContent = string.Empty;

            //Get the last version content
            lastIndex = validContent.LastIndexOf("[VersionDate]");
            // Unlike RecordCommonTDTFile, this loop also accepts a tag at position 0, so a record
            // at the very start of the file is parsed too.
            while (lastIndex != -1 && lastIndex < validContent.Length)
            {
                // Each record runs to the end of the remaining text minus one character. The
                // remaining text is then cut off before this tag, so the next pass finds the
                // record before it.
                eachRecordContent = validContent.Substring(lastIndex, validContent.Length - lastIndex - 1);
                validContent = validContent.Substring(0, lastIndex);
                RecordWifiInfo(eachRecordContent);
                lastIndex = validContent.LastIndexOf("[VersionDate]");
            }
        }

        /// <summary>
        /// Parses one WIFI record. It logs the version line and three header fields. It reads the
        /// start and end times from the header values at positions 3 and 4. Then it logs each
        /// section between consecutive Wifi tags through RecordWifiContent.
        /// </summary>
        private void RecordWifiInfo(string wifiContent)
        {
            //get Version date of wifi file information
            int aa_index = wifiContent.IndexOf("[HeaderV5]");
            if (aa_index != -1 && aa_index < wifiContent.Length)
            {
                string versionDate = wifiContent.Substring(0, aa_index - 1);
                string[] tempContentArray2 = versionDate.Split('\n');

                string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                {
                    NewApplicationID = "PELVOVAN Care D",
                    Area = serverVersion,
                    Function = "WIFI",
                    Action = "VersionDate",
                    Result = tempContentArray2[1].Remove(tempContentArray2[1].Length - 1),
                };
                MetricsController.LogItem(baseMetricEntry, false);
            }


            //get headinfo of wifi file information
            string sectionHead = string.Empty;
            string saveMetaData = string.Empty;
            string startTime = string.Empty;
            string endTime = string.Empty;
            DateTime start = DateTime.UtcNow;
            DateTime end = DateTime.UtcNow;

            // The header slice runs from [HeaderV5] up to [WifiStates].
            int band_index = wifiContent.IndexOf("[WifiStates]");
            if (band_index != -1 && aa_index < band_index)
            {
                sectionHead = wifiContent.Substring(aa_index, band_index - aa_index);
                string[] headArray = sectionHead.Split('\n');

                // Both the tag line and the value line must be longer than one character, because
                // each loses its last character before being split.
                if (headArray.Length > 1 && headArray[0].Length > 1 && headArray[1].Length > 1)
                {
                    // Example: "[HeaderV5]Serial,Ver,Mode,Start,End\r" yields five keys. The first
                    // value becomes saveMetaData, and values 3 and 4 are parsed as the start and
                    // end times below.
                    string headMetaKeys = headArray[0].Remove(headArray[0].Length - 1).Split(']')[1];
                    string headMetaValues = headArray[1].Remove(headArray[1].Length - 1);
                    string[] headMetaKeySplit = headMetaKeys.Split(',');
                    string[] headMetaValueSplit = headMetaValues.Split(',');
                    // Three keys or more cause the first three pairs to be logged. The time fields
                    // need more than four keys.
                    if (headMetaKeySplit.Length > 2)
                    {
                        saveMetaData = headMetaValueSplit[0];

                        string serverVersion = VCCommonFunc.Instance.GetBuildVersion();
                        List<string> extensionList = new List<string>();
                        BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
                        {
                            NewApplicationID = "PELVOVAN Care D",
                            Area = serverVersion,
                            Function = "WIFI",
                            Action = "Header"
                        };

                        for (int i = 0; i < 3; i++)
                        {
                            baseMetricEntry.Result = headMetaKeySplit[i];
                            extensionList.Clear();
                            extensionList.Add(headMetaValueSplit[i]);
                            baseMetricEntry.ExtensionKeys = extensionList;

                            MetricsController.LogItem(baseMetricEntry, false);
                        }
                    }

                    // The time fields are taken only when the key count is more than four. A
                    // failed parse sets the value to DateTime.MinValue, and with fewer keys both
                    // times stay at UtcNow.
                    if (headMetaKeySplit.Length > 4)
                    {
                        startTime = headMetaValueSplit[3];
                        endTime = headMetaValueSplit[4];

                        DateTime.TryParse(startTime, out start);
                        DateTime.TryParse(endTime, out end);
                    }

                }
            }


            //[WifiStates]  [WifiStateTransit]  [WifiConnected]   [WifiErrors]    [WifiAccessPoints]  [WifiRss]  '[WifiChannel]
            {
                // Each section runs from its tag to the next tag in the listed order. It is logged
                // only if the next tag is found after the previous one, and all sections share the
                // header serial and times.
                int wifiStatesTransitIndex = wifiContent.IndexOf("[WifiStateTransit]");
                if (wifiStatesTransitIndex != -1 && band_index < wifiStatesTransitIndex)
                {
                    string wifiStatesContent = wifiContent.Substring(band_index, wifiStatesTransitIndex - band_index);
                    RecordWifiContent(wifiStatesContent, saveMetaData, start, end);

                }

                int wifiConnectedIndex = wifiContent.IndexOf("[WifiConnected]");
                if (wifiConnectedIndex != -1 && wifiStatesTransitIndex < wifiConnectedIndex)
                {
                    string wifiStatesTransitContent = wifiContent.Substring(wifiStatesTransitIndex, wifiConnectedIndex - wifiStatesTransitIndex);
                    RecordWifiContent(wifiStatesTransitContent, saveMetaData, start, end);
                }

                int wifiErrorsIndex = wifiContent.IndexOf("[WifiErrors]");
                if (wifiErrorsIndex != -1 && wifiConnectedIndex < wifiErrorsIndex)
                {

                    string wifiConnectedContent = wifiContent.Substring(wifiConnectedIndex, wifiErrorsIndex - wifiConnectedIndex);
                    RecordWifiContent(wifiConnectedContent, saveMetaData, start, end);
                }

                int wifiAccessPointsIndex = wifiContent.IndexOf("[WifiAccessPoints]");
                if (wifiAccessPointsIndex != -1 && wifiErrorsIndex < wifiAccessPointsIndex)
                {
                    string wifiErrorsContent = wifiContent.Substring(wifiErrorsIndex, wifiAccessPointsIndex - wifiErrorsIndex);
                    RecordWifiContent(wifiErrorsContent, saveMetaData, start, end);
                }

                int wifiRSSIndex = wifiContent.IndexOf("[WifiRss]");
                if (wifiRSSIndex != -1 && wifiAccessPointsIndex < wifiRSSIndex)
                {
                    string wifiAccessPointsContent = wifiContent.Substring(wifiAccessPointsIndex, wifiRSSIndex - wifiAccessPointsIndex);
                    RecordWifiContent(wifiAccessPointsContent, saveMetaData, start, end);
                }

                int wifiChannelIndex = wifiContent.IndexOf("[WifiChannel]");
                if (wifiChannelIndex != -1 && wifiRSSIndex < wifiChannelIndex)
                {
                    string wifiRSSContent = wifiContent.Substring(wifiRSSIndex, wifiChannelIndex - wifiRSSIndex);
                    RecordWifiContent(wifiRSSContent, saveMetaData, start, end);
                }

                int wifiLocaleIndex = wifiContent.IndexOf("[WifiLocales]");
                // Without [WifiLocales], the channel slice runs to the end. The locale slice
                // runs to the end minus its last character.
                if (wifiChannelIndex != -1 && wifiChannelIndex < wifiLocaleIndex)
                {
                    string wifiChannelContent = wifiContent.Substring(wifiChannelIndex, wifiLocaleIndex - wifiChannelIndex);
                    RecordWifiContent(wifiChannelContent, saveMetaData, start, end);

                    // This check is always true once IndexOf has found the tag inside the string.
                    // The locale slice then runs to the end minus one character.
                    if (wifiLocaleIndex < wifiContent.Length)
                    {
                        string wifiLocalesContent = wifiContent.Substring(wifiLocaleIndex, wifiContent.Length - wifiLocaleIndex - 1);
                        RecordWifiContent(wifiLocalesContent, saveMetaData, start, end);
                    }
                }
                else if (wifiChannelIndex != -1 && wifiLocaleIndex == -1)
                {
                    string wifiChannelContent = wifiContent.Substring(wifiChannelIndex, wifiContent.Length - wifiChannelIndex - 1);
                    RecordWifiContent(wifiChannelContent, saveMetaData, start, end);
                }
            }
        }
        /// <summary>
        /// Works like RecordCommonTdtContent, but with "WIFI" as the function name and always the
        /// current build version as Area. The keys are everything after the first ']' of the tag
        /// line, not only up to a second ']'.
        /// </summary>
        private void RecordWifiContent(string recordContent,string serialNum,DateTime dtStart,DateTime dtEnd)
        {
            string[] thermHeadArray = recordContent.Split('\n');
            string thermKeys = thermHeadArray[0];
            if (thermKeys.Length > 1)
            {
                thermKeys = thermKeys.Remove(thermKeys.Length - 1);
                // If the tag line has no ']', index is -1 and the whole line, minus its last
                // character, becomes the keys. Example: "[WifiRss]Rssi,Count\r" gives
                // "Rssi,Count".
                int index = thermKeys.IndexOf("]");
                thermKeys = thermKeys.Substring(index + 1, thermKeys.Length - index - 1);
            }

            string serverVersion = VCCommonFunc.Instance.GetBuildVersion();

            BaseMetricEntry baseMetricEntry = new BaseMetricEntry()
            {
                NewApplicationID = "PELVOVAN Care D",
                Area = serverVersion,
                Function = "WIFI",
                Action = serialNum,
                Result = thermKeys,
                StartTicks = dtStart.Ticks,
                EndTicks = dtEnd.Ticks,
                AggregationType = AggregationType.NoAgg,
                Value = 1
            };

            List<string> extensionList = new List<string>();
            for (int i = 1; i < thermHeadArray.Length; i++)
            {
                // Rows of zero or one character are skipped. Longer rows lose their last character
                // and are logged one per entry, reusing the same entry and list.
                if (thermHeadArray[i].Length > 1)
                {
                    string thermValues = thermHeadArray[i].Remove(thermHeadArray[i].Length - 1);
                    extensionList.Clear();
                    extensionList.Add(thermValues);
                    baseMetricEntry.ExtensionKeys = extensionList;

                    MetricsController.LogItem(baseMetricEntry, false);
                }
            }
        }
        
    }
}

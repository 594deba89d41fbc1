/*
 * Stores per-boot power time records in an XML file in the program data folder, then reads them
 * back, logs each value to metrics and removes the file. POTCollection calls SaveXMLFile once for
 * each power-on and shutdown pair, and each call appends one record to whatever file is already
 * there. WriteLogItem passes the root's first child to UploadList, which sends each attribute as a
 * separate metrics item under the CollectData title. The module init calls WriteLogItem and then
 * DeleteXmlFile when it sees the upload switch. Failures inside each method are caught and never
 * reach the caller.
 */
using System;
using System.IO;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using MiteVelToolkit.Metrics;
using MiteVel.Utilities.VCUtilities;

namespace CollectPOTDataBL
{
    /// <summary>
    /// CollectPOTData XML 
    /// </summary>
    public class CollectPOTDataXML
    {
        /// <summary>
        /// instance of XMLWrapper
        /// </summary>
        private XMLWrapper _xmlwrap = new XMLWrapper();

        /// <summary>
        /// create new xml file 
        /// </summary>
        /// <returns>return true if success. false if not.</returns>
        private bool CreateFile()
        {
            // Resets the wrapper and builds, in memory only, a TimeNode root with UTF-8 encoding,
            // a standalone declaration, a version attribute and one empty TimeInfo child. Returns
            // true only if every wrapper call completes without throwing.
            bool isSuccess = false;
            try
            {
                _xmlwrap.Clear();
                _xmlwrap.Tag = POTConstants.TIMENODE;
                _xmlwrap.Encoding = "utf-8";
                _xmlwrap.Standalone = true;
                _xmlwrap.AddAttribute("version", "1.0");
                _xmlwrap.NewChild(POTConstants.TIMEINFO, "");
                // FirstChild2 is the last step here, as FindChild2(TIMEINFO) is in SaveXMLFile's
                // loaded-file branch, before a record is added.
                _xmlwrap.FirstChild2();

                isSuccess = true;
            }
            catch
            {
            }
            return isSuccess;
        }

        /// <summary>
        /// save and upadte the xml file 
        /// </summary>
        /// <param name="collectDate">start-up date</param>
        /// <param name="awakeTime">awake time</param>
        /// <param name="sleepTime">sleep time</param>
        /// <param name="csBy"> Connected Standby</param>
        /// <param name="fastStartUpTime">fastStartUp time</param>
        /// <param name="hibernateTime">hinberate time</param>
        /// <param name="totalLength">total of the time</param>
        public bool SaveXMLFile(string collectDate, string awakeTime, string sleepTime, string csBy, string fastStartUpTime, string hibernateTime, string totalLength)
        {
            // Creates the program data folder if needed, loads the existing file or starts a new
            // document, adds one record and writes the whole document back. Returns true only when
            // SaveXml reports success; any exception, including one from folder creation or
            // loading, gives false.
            bool isSuccess = false;

            string vcProgramDataPath = VCPathManager.VCProgramDataPath;

            try
            {
                if (!Directory.Exists(vcProgramDataPath))
                {
                    Directory.CreateDirectory(vcProgramDataPath);
                }

                string configFilePath = Path.Combine(vcProgramDataPath, POTConstants.FILE_NAME);

                if (File.Exists(configFilePath))
                {
                    _xmlwrap.LoadXmlFile(configFilePath);

                    // Records are always added under TimeInfo, so a loaded file without that node
                    // first gets an empty one.
                    if (!_xmlwrap.FindChild2(POTConstants.TIMEINFO))
                    {
                        _xmlwrap.NewChild(POTConstants.TIMEINFO, "");
                        _xmlwrap.FindChild2(POTConstants.TIMEINFO);
                    }
                }
                else
                {
                    // A new document exists only in memory until the SaveXml call below writes it,
                    // so nothing reaches disk if a later step throws.
                    CreateFile();
                }

                // Each call adds one TimeLength record carrying the start-up date, a PowerOnTime
                // child with awake, sleep, connected standby and total times, and a PowerOffTime
                // child with fast startup and hibernate times. UploadList reads this layout back
                // attribute by attribute.
                _xmlwrap.NewChildToFirst(POTConstants.TIMELENGTH, "");
                _xmlwrap.FindChild2(POTConstants.TIMELENGTH);

                _xmlwrap.AddAttribute(POTConstants.STARTUP_DATE, collectDate);
                XMLWrapper temp = _xmlwrap.NewChild(POTConstants.POWERONTIME, "");
                temp.FindChild2(POTConstants.POWERONTIME);
                temp.AddAttribute(POTConstants.AWAKE_TIME, awakeTime);
                temp.AddAttribute(POTConstants.SLEEP_TIME, sleepTime);
                temp.AddAttribute(POTConstants.CONNECTEDSTANDBY, csBy);
                temp.AddAttribute(POTConstants.TOTALLENGTH, totalLength);

                XMLWrapper temp1 = _xmlwrap.NewChild(POTConstants.POWEROFFTIME, "");
                temp1.FindChild2(POTConstants.POWEROFFTIME);
                temp1.AddAttribute(POTConstants.FASTSTARTUPTIME, fastStartUpTime);
                temp1.AddAttribute(POTConstants.HIBERNATETIME, hibernateTime);


                if (_xmlwrap.SaveXml(configFilePath))
                {
                    isSuccess = true;
                }
            }
            catch
            {
                //save fail
            }
            return isSuccess;
        }


        /// <summary>
        /// delete the XML file
        /// </summary>
        public void DeleteXmlFile()
        {
            try
            {
                // A missing file is not an error. Any IO exception is swallowed and leaves the
                // file in place, so its records are read again at the next upload.
                string configFilePath = Path.Combine(VCPathManager.VCProgramDataPath, POTConstants.FILE_NAME);

                if (File.Exists(configFilePath))
                {
                    File.Delete(configFilePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// write the item to log file
        /// </summary>
        public void WriteLogItem()
        {
            try
            {
                string configFilePath = Path.Combine(VCPathManager.VCProgramDataPath, POTConstants.FILE_NAME);

                if (File.Exists(configFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities referenced
                    // by the file.
                    doc.XmlResolver = null;
                    doc.Load(configFilePath);

                    XmlElement elem = doc.DocumentElement;
                    if (null != elem)
                    {
                        // Only the root's first child is examined, and UploadList logs nothing
                        // unless that node is named TimeInfo. A root with no children gives a null
                        // node, and UploadList catches the resulting exception.
                        XmlNode nodeSection = elem.FirstChild;
                        UploadList(nodeSection);
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// log every collected time item to the metrics
        /// </summary>
        /// <param name="node"></param>
        private void UploadList(XmlNode node)
        {
            try
            {
                // The TimeInfo match ignores case, while the PowerOnTime and PowerOffTime cases
                // below are exact, case-sensitive matches.
                if (node.Name.ToUpperInvariant().Equals(POTConstants.TIMEINFO.ToUpperInvariant()))
                {
                    foreach (XmlNode tempNode in node.ChildNodes)
                    {
                        // A record with any attribute must have StartUpDate. If it is missing, the
                        // indexer returns null, the Value access throws, and the catch ends
                        // logging for all remaining records; items already logged stay logged.
                        if (0 != tempNode.Attributes.Count)
                        {
                            MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.STARTUP_DATE, tempNode.Attributes[POTConstants.STARTUP_DATE].Value);
                        }

                        foreach (XmlNode powerNode in tempNode.ChildNodes)
                        {
                            switch (powerNode.Name)
                            {
                                case POTConstants.POWERONTIME:
                                    if (0 == powerNode.Attributes.Count)
                                    {
                                        // This continue moves to the next child of the record,
                                        // skipping a PowerOnTime node with no attributes. A node
                                        // that has only some of the four attributes throws as
                                        // described above.
                                        continue;
                                    }
                                    MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.AWAKE_TIME, powerNode.Attributes[POTConstants.AWAKE_TIME].Value);
                                    MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.SLEEP_TIME, powerNode.Attributes[POTConstants.SLEEP_TIME].Value);
                                    MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.CONNECTEDSTANDBY, powerNode.Attributes[POTConstants.CONNECTEDSTANDBY].Value);
                                    MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.TOTALLENGTH, powerNode.Attributes[POTConstants.TOTALLENGTH].Value);
                                    break;
                                case POTConstants.POWEROFFTIME:
                                    if (0 == powerNode.Attributes.Count)
                                    {
                                        continue;
                                    }
                                    MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.FASTSTARTUPTIME, powerNode.Attributes[POTConstants.FASTSTARTUPTIME].Value);
                                    MetricsController.LogItem(POTConstants.COLLECT_DATA, POTConstants.HIBERNATETIME, powerNode.Attributes[POTConstants.HIBERNATETIME].Value);
                                    break;
                                default:
                                    break;

                            }
                        }
                    }
                }
            }
            catch
            {
                return;
            }
        }
    }
}

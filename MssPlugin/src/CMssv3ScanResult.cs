using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MssPlugin
{
    class CMssv3ScanResult
    {

        private class XMLTagNames
        {
            //used for reading the scanresultxml (part of the @> mssc <@ data contract)

            //Note these fields should be a direct word for word copy of the string type constants defined in ScanResultXMLTagNames  

            public const string overallstate = "overallstate";
            public const string avdetails = "avdetails";
            public const string fwdetails = "fwdetails";
            public const string sadetails = "sadetails";
            public const string state = "state";
            public const string name = "name";
            public const string ismcafee = "ismcafee";
            public const string scanresult = "scanresult";
        }

        private int _securityStatus; //flags to track antivirus, firewall and SA protection state
        //xml path initialization
        private string _scanResultXMLPath = string.Empty;

        //once it hits a public get `VirusCount` will return actual number of viruses found
        private int _virusCount;
        private int _webThreatCount;

        public string ScanResultXMLPath
        {
            set { _scanResultXMLPath = value; }
        }

        /// <summary>
        /// This property will have a single value saying state of security flags (Antivirus suite / Firewall / Secure Access) installed on system.
        /// </summary>
        public int SecurityStatus { get { return _securityStatus; } }

        /// <summary>
        /// This indicates number of virus found on machine after on demand scan
        /// </summary>
        public int VirusCount { get { return _virusCount; } }

        /// <summary>
        /// This indicates number of WebThreats<blocked & allow> found on machine after on demand scan.
        /// </summary>
        public int WebThreatCount { get { return _webThreatCount; } }

        /// <summary>
        /// scanresult.xml parsing is done.
        /// </summary>
        public bool IsParsingDone { get; set; }

        /// <summary>
        /// Scanresult.xml was not corrupted.
        /// </summary>
        public bool IsGood { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public CMssv3ScanResult()
        {
        }

        /// <summary>
        /// used to check the existance of scanresults.xml
        /// </summary>
        public bool IsFileExists { get; set; }

        /// <summary>
        /// Parses the scan result file and ORs the per-section flags into SecurityStatus. A missing
        /// file leaves IsFileExists false and the other flags untouched; any load or parse
        /// exception sets IsGood and IsParsingDone false.
        /// </summary>
        public void ReadOfflineResult()
        {
            // Reset first so flags from an earlier call never carry over into this read.
            _securityStatus = 0;
            FileStream fileStreamReader = null;
            try
            {
                if (File.Exists(_scanResultXMLPath))
                {
                    IsFileExists = true;
                    fileStreamReader = File.Open(_scanResultXMLPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    XDocument xDoc = XDocument.Load(fileStreamReader);
                    //we only accept one 'scanResults' element, discard all other
                    foreach (XElement xNode in xDoc.Elements(XName.Get("scanResults")).Elements())
                    {
                        if (xNode.Name == null)
                        {
                            //continue for loop
                            continue;
                        }
                        // Tags are lower-cased and trimmed before the switch, so "AvDetails"
                        // matches avdetails; unknown tags fall through and are ignored.
                        string tag = xNode.Name.ToString().ToLower().Trim();
                        switch (tag)
                        {
                            case XMLTagNames.avdetails:
                                // Antivirus flags use bits 1 to 128 and bit 262144; firewall uses
                                // 256 to 32768; SA uses 65536, 131072 and 524288, so OR-ing
                                // sections never collides.
                                _securityStatus |= getAvFlags(xNode);
                                _securityStatus |= getAvThreatFlags(xNode);
                                break;
                            case XMLTagNames.fwdetails:
                                _securityStatus |= getFwFlags(xNode);
                                break;
                            case XMLTagNames.sadetails:
                                _securityStatus |= getSAFlags(xNode);
                                _securityStatus |= getWebThreatFlags(xNode);
                                break;
                        }
                    }
                    // Both flags are set only after the whole file was walked without an
                    // exception.
                    IsParsingDone = true;
                    IsGood = true;
                }
                else
                {
                    IsFileExists = false;
                }
            }
            catch (Exception)
            {
                IsGood = false;
                IsParsingDone = false;
            }
            finally
            {
                if (fileStreamReader != null)
                {
                    try
                    {
                        // A failure while closing also marks the result bad, even if parsing
                        // itself succeeded.
                        fileStreamReader.Dispose();
                    }
                    catch (Exception)
                    {
                        IsGood = false;
                        IsParsingDone = false;
                    }
                }
            }
        }

        /// <summary>
        /// Bit 1 means ismcafee is 1; one state bit is added from the state element. Installed and
        /// disabled share bit 4. Example: ismcafee 1 and state 3 give 1 | 2 = 3. Unknown or missing
        /// state adds nothing.
        /// </summary>
        protected int getAvFlags(XElement xNode)
        {
            int st = 0;
            int avInstalled = getInt(xNode, XMLTagNames.ismcafee);
            //if this is not valid MA antivirus do not read state flags.
            if (1 == avInstalled)
                st |= 1;


            // A missing or non-numeric state reads as 0, which hits the default case.
            int state = this.getInt(xNode, XMLTagNames.state);
            switch (state)
            {
                case CMssV3ProdState.PRODUCTSTATE_INSTALLED:
                case CMssV3ProdState.PRODUCTSTATE_DISABLED:
                    {
                        st |= 4;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_ENABLED:
                    {
                        st |= 2;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_MULTIPLE:
                    {
                        st |= 8;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_OUTOFDATE:
                    {
                        st |= 16;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_EXPIRED:
                    {
                        st |= 32;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_OUTOFGRACE:
                    {
                        st |= 64;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_DEACTIVATED:
                    {
                        st |= 128;
                        break;
                    }
                default:
                    {
                        st |= 0;
                        break;
                    }
            }

            return st;
        }

        /// <summary>
        /// Same layout as getAvFlags shifted left by 8 bits: ismcafee 1 and state 3 give 256 | 512
        /// = 768.
        /// </summary>
        protected int getFwFlags(XElement xNode)
        {
            int st = 0;
            int fwInstalled = getInt(xNode, XMLTagNames.ismcafee);
            //if this is not valid MA firewall do not read state flags.
            if (1 == fwInstalled)
                st |= 256;


            int state = this.getInt(xNode, XMLTagNames.state);
            switch (state)
            {
                case CMssV3ProdState.PRODUCTSTATE_INSTALLED:
                case CMssV3ProdState.PRODUCTSTATE_DISABLED:
                    {
                        st |= 1024;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_ENABLED:
                    {
                        st |= 512;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_MULTIPLE:
                    {
                        st |= 2048;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_OUTOFDATE:
                    {
                        st |= 4096;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_EXPIRED:
                    {
                        st |= 8192;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_OUTOFGRACE:
                    {
                        st |= 16384;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_DEACTIVATED:
                    {
                        st |= 32768;
                        break;
                    }
                default:
                    {
                        st |= 0;
                        break;
                    }
            }

            return st;
        }

        /// <summary>
        /// SA has no installed bit; only enabled (65536) and do-not-care (131072) are reported.
        /// </summary>
        protected int getSAFlags(XElement xNode)
        {
            int st = 0;

            int state = this.getInt(xNode, XMLTagNames.state);
            switch (state)
            {
                case CMssV3ProdState.PRODUCTSTATE_ENABLED:
                    {
                        st |= 65536;
                        break;
                    }
                case CMssV3ProdState.PRODUCTSTATE_DONOTCARE:
                    {
                        st |= 131072;
                        break;
                    }
                default:
                    {
                        st |= 0;
                        break;
                    }
            }

            return st;
        }

        /// <summary>
        /// Counts scannedItem elements under the first virusReport plus those under the first
        /// pupReport; further reports of either kind are not counted. Example: 2 items in the first
        /// virusReport and 1 in the first pupReport give 3 and bit 262144.
        /// </summary>
        protected int getAvThreatFlags(XElement xNode)
        {
            //in secure 1.7 an odd behavior for scanresults.xml came in that virusreport was lost.
            //it is accepted that avdetails can have multiple virusreport there were also instances that device is infected with multiple viruses.
            //also there was one more element called pupreport.
            int retValue = 0;

            // Reset here so a file without avdetails keeps the count from this object's last read,
            // while one with avdetails replaces it.
            _virusCount = 0;
            _virusCount += xNode.Descendants(XName.Get("virusReport"))
                .Select(el => el.Descendants(XName.Get("scannedItem")).Count()).FirstOrDefault();
            _virusCount += xNode.Descendants(XName.Get("pupReport"))
                .Select(el => el.Descendants(XName.Get("scannedItem")).Count()).FirstOrDefault();

            if (_virusCount > 0)
            {
                retValue |= 262144;
            }

            return retValue;
        }

        /// <summary>
        /// Counts url elements in the first webReport only; any count above zero sets bit 524288.
        /// </summary>
        protected int getWebThreatFlags(XElement xNode)
        {
            int retValue = 0;

            _webThreatCount = 0;
            _webThreatCount += xNode.Descendants(XName.Get("webReport"))
                .Select(el => el.Descendants(XName.Get("url")).Count()).FirstOrDefault();

            if (_webThreatCount > 0)
            {
                retValue |= 524288;
            }

            return retValue;
        }

        /// <summary>
        /// Returns 0 when the child element is absent or its text is not an integer, so callers
        /// cannot tell missing from an explicit 0.
        /// </summary>
        protected int getInt(XElement xNode, string name)
        {
            int val = 0;

            XElement element = xNode.Element(XName.Get(name));

            if (element != null)
                int.TryParse(element.Value, out val);

            return val;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.Password;

// Namespace Metrics is used to record information into the metrics file
namespace Metrics
{
    public class Metrics
    {
        // Path and filename
        private static string _fileName = MiteVel.Utilities.VCUtilities.VCPathManager.MetricsFilePath;

        // The user agent used when posting to the metrics server
        private static string _userAgent = "PELVOVAN Care 6.0";

		// This is the URL path to the metrics server: the setting UploadUrl of section "Metrics" in
		// Configuration.xml beside the program
		private static string _metricServerPath = new MiteVelToolkit.App.ConfigManager().GetConfig("Metrics", "UploadUrl", "https://metrics.example:443/perl/vcupload.pl");

        // Used to hold the xml objects
        private static XMLWrapper _rep = new XMLWrapper();

        // Used to keep a list of the log items
        private static List<string> _log = new List<string>();

        private static List<string> _moreInfo = new List<string>();

		// Used to indicate the version of the Metrics file
        private const string XMLversion = "1.0";

        // Used to hold the GUID for the metrics report
        private static String _GUIDForMetrics = String.Empty;

        // Used to hold the Model for the metrics report
        private static String _Model = String.Empty;

        // Used to hold the OS for the metrics report
        private static String _OS = String.Empty;

        private static String _appName;
        private static String _appVer;

        // The culture to be used for this metrics program
        private static CultureInfo _culture = new CultureInfo("en-US");
        private static String _progLocation;
        private static String _progLang;

		/// <summary>
		/// This is the key location for the metric GUID in the registry
		/// </summary>
		private const string _keyMetr = "SOFTWARE\\Sony Corporation\\Metrics";

		/// <summary>
		/// This is the setter method for the registry GUID
        /// Allows one application to store the GUID and others can retrieve it
		/// </summary>
		public static string MetricsGUID
		{
			set
			{
				_GUIDForMetrics = value;
			}
		}

        /// <summary>
        /// This is the setter method for the model name used in the metrics report
        /// </summary>
        public static string ModelName
        {
            set
            {
                _Model = value;
            }
        }

        /// <summary>
        /// This is the setter method for the OS name used in the metrics report
        /// </summary>
        public static string OSName
        {
            set
            {
                _OS = value;
            }
        }


		/// <summary>
		/// Called to initialize the metrics program
		/// </summary>
		/// <param name="appName">Name of the program running</param>
		/// <param name="appVersion">Version of the program running</param>
		/// <param name="location">The system location for the program</param>
		/// <param name="language">The display language for the program</param>
		public void Initialize(String appName, String appVersion, String location, String language)
		{
            _appName = appName;
            _appVer = appVersion == null ? "unknown" : appVersion;
            if (_appVer != "unknown")
            {
                try
                {
                    var ver = new Version(_appVer);
                    _appVer = ver.Major.ToString(_culture) + "." + ver.Minor.ToString(_culture);
                }
                catch
                { }
            }
            _progLocation = location;
            _progLang = language;
		}

        public Boolean Initialize(String appName, String appVersion, String location, String language, String fullFilePath, String userAgent, String fullServerPath)
        {
            Boolean returnValue = true;

            Initialize(appName, appVersion, location, language);

            _userAgent = userAgent;

            FileInfo f = new FileInfo(fullFilePath);
            // Failing to create the directory is reported by the return value, but the new paths
            // are still applied.
            if (!Directory.Exists(f.DirectoryName))
            {
                try
                {
                    Directory.CreateDirectory(f.DirectoryName);
                }
                catch
                {
                    returnValue = false;
                }
            }

            _fileName = fullFilePath;
            _metricServerPath = fullServerPath;

            return returnValue;
        }

        /// <summary>
        /// Attempt to upload the metrics file to the server
        /// </summary>
		/// <param name="prePendName">Prepend a filename to the upload log file if sucessfully upladed</param>
        /// <param name="modelName">model name to be used</param>
        /// <param name="serialNumber">serial number to be used</param>
        // Return True if SUCCESS
        public Boolean TryUpload(String prePendName, String modelName, String serialNumber)
        {
            bool succUpload = false;
            bool createNew;
            // Both TryUpload and UpdateMetrics use the named mutex "MetricsMutex", so processes
            // sharing the file serialize their read-modify-write steps. A new mutex is requested
            // with initial ownership. If it already exists, WaitOne blocks until the holder
            // releases it.
            using (Mutex mutex = new Mutex(true, @"MetricsMutex", out createNew)) //Mutex, as other processes may be attempting to add to the file
            {
                if (!createNew)
                {
                    // WaitOne can also return true when the previous owner exited without
                    // releasing the mutex; the abandoned state is then reported by an exception,
                    // which this code doesn't catch. In either case ownership is taken, and
                    // ReleaseMutex below must run.
                    createNew = mutex.WaitOne(); //Wait to have mutex ownership
                }

                if (createNew) //Able to lock
                {
                    if (File.Exists(_fileName)) //If the file doesn't exist, no real need to upload it
                    {
                        try
                        {
                            bool allSucc = true;
                            bool fileNeedsSaving = false;

                            // When the CustomerCalls feature is off, the file is still uploaded as
                            // it is. allSucc only records whether the merge happened and doesn't
                            // block the upload.
                            if (!VCCommonFunc.IsFeatureAvailable("CustomerCalls"))
                            {
                                allSucc = false;
                            }
                            else if (!LoadFile())
                            {
                                allSucc = false;
                            }
                            else
                            {
                                // Once the file has loaded, it is saved again even if fetching
                                // call data fails. GetCallCenterDataFromServer may already have
                                // removed an existing CustomerCalls node from the in-memory tree.
                                fileNeedsSaving = true;

                                string fullServerPathForCalls = string.Empty;
                                bool isUrlRetrived = GetCallCenterServerURL(ref fullServerPathForCalls, modelName, serialNumber);

                                //If Contacts.xml not present or CallCenter URL not present
                                if (!isUrlRetrived)
                                {
                                    allSucc = false;
                                }
                                else
                                {
                                    // Intialize a stream to hold the call center data
                                    String callCenterStream = String.Empty;

                                    // Get CallCenter data
                                    allSucc = GetCallCenterDataFromServer(fullServerPathForCalls, ref callCenterStream);
                                    // Both the fetch result and non-empty content are required
                                    // before merging. A body that was read but later failed
                                    // validation has allSucc false and is skipped.
                                    if (string.IsNullOrEmpty(callCenterStream))
                                    {
                                        allSucc = false;
                                    }
                                    else
                                    {
                                        if (allSucc)
                                        {
                                            // Add the callcenter data to metrics.
                                            if (!AddCallCenterData(callCenterStream))
                                            {
                                                allSucc = false;
                                            }
                                        }
                                    }
                                }
                            }

                            if (fileNeedsSaving)
                            {
                                SaveFile();
                            }

                            // An empty guid makes Upload read the GUID from the registry. The
                            // local file is deleted only after the server reports STATUSCODE 1, so
                            // a failed upload leaves it to be retried.
                            if (Upload(prePendName, ""))
                            {
                                succUpload = true;

                                File.Delete(_fileName);
                            }
                        }
                        catch
                        {
                        }
                    } // File.Exists
                    mutex.ReleaseMutex();
                } //Mutex
            }
            return succUpload;
        }

        /// <summary>
        /// Special Upload for when introducing a new filename to upload already built without using Add
        /// @Zipped
        /// </summary>
        /// <param name="name">Name of file to be zipped and uploaded</param>
        /// <param name="prePendName">Prepend a filename to the upload log file if sucessfully upladed</param>
        // Return True if SUCCESS
        public Boolean UploadADifferentFile(String name, String prePendName)
        {
            return UploadADifferentFile(name, prePendName, "");
        }

        public Boolean UploadADifferentFile(String name, String prePendName, String guid)
        {
            // _fileName is static and is swapped just for this call. finally restores it even if
            // Upload throws. Other members that run while it is swapped would see the other path.
            String currFileName = _fileName;
            Boolean retVal = false;

            try
            {
                _fileName = name;
                retVal = Upload(prePendName, guid);
            }
            catch
            {
            }
            finally
            {
                _fileName = currFileName; //restore it
            }

            return retVal;
        }

        /// <summary>
        /// Upload's the current file to the server
        /// Assumes file has already be loaded/checked
        /// @Zipped
        /// </summary>
		/// <param name="prePendName">Prepend a filename to the upload log file if sucessfully upladed</param>
        /// <param name="guid">Over-ride of the GUID to use (otherwise GUID is retrieved from registry</param>
        // Return True if SUCCESS
        private static Boolean Upload(String prePendName, String guid)
        {
            Boolean returnValue = false;

            // Get the GUID from the registry
            if (String.IsNullOrEmpty(guid))
            {
                // ReadRegistry tries the shorter key path first and then _keyMetr. The value set
                // through MetricsGUID is used only if both are empty.
                if (!ReadRegistry("GUID", out guid))
                {
                    guid = _GUIDForMetrics; //Use the cache update
                }
            }
            else
            {
                //just use it.  This is typically used for the upload fail file
            }

            // Prepend the current date and time, format = yyMMdd_HHmm_GUID.zip
            guid = (DateTime.Now).ToString("yyMMdd_HHmm_", _culture) + guid.Replace("-", "_") + ".zip";

			if (!string.IsNullOrEmpty(prePendName))
			{
				guid = prePendName + "_" + guid;
			}

            try
            {
                // The file text, which is already encrypted, is compressed again in the
                // 4-bytes-per-char layout before it is posted.
                returnValue = HTTPS(guid, ZipStringToArray(File.ReadAllText(_fileName)));
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Trys to HTTPS the data to the e-support server
        /// </summary>
        /// <param name="name">name of the file being uploaded</param>
        /// <param name="buffer">buffer to be uploaded</param>
        // Return True if SUCCESS
        private static Boolean HTTPS(String name, Byte[] buffer)
        {
            Boolean returnValue = false;

            if (name != null && buffer != null)
            {
                // Set the boundary char sequence.
                const String Boundary = "+++++";
                // Adding the tick count in hex makes the multipart boundary differ per request, so
                // it is unlikely to occur inside the zipped body.
                String boundary = Boundary + DateTime.Now.Ticks.ToString("x", _culture);

                // Create the request
                var httpRequest = (HttpWebRequest)WebRequest.Create(_metricServerPath);
                httpRequest.Method = "POST";
                httpRequest.UserAgent = _userAgent;
                httpRequest.KeepAlive = true;
                httpRequest.Credentials = new NetworkCredential(@"<metrics-user>", PasswordManager.GetNetworkPassword());

                // Add the boundary char sequence to the request.
                httpRequest.ContentType = "multipart/form-data; boundary=" + boundary;

                // The body begins with CRLF before the first boundary line. The closing boundary
                // ends with "--", which marks the end of the multipart body.
                var formItem = "\r\n--" + boundary + "\r\n";

                // Add the file name into the header
                String header = String.Format(_culture, "Content-Disposition: form-data; " +
                    "name=\"{0}\"; filename=\"{1}\"\r\n" +
                    "Content-Type: application/x-zip-compressed" +
                    "\r\n\r\n", "fname", name);

                Byte[] startItem = Encoding.ASCII.GetBytes(formItem);
                Byte[] headerByte = Encoding.UTF8.GetBytes(header);
                Byte[] endItem = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

                // Create a temporary memory stream
                using (var stm = new MemoryStream())
                {
                    stm.Write(startItem, 0, startItem.Length);
                    stm.Write(headerByte, 0, headerByte.Length);
                    stm.Write(buffer, 0, buffer.Length);
                    stm.Write(endItem, 0, endItem.Length);

                    // Set the content length
                    httpRequest.ContentLength = stm.Length;

                    using (Stream requestStm = httpRequest.GetRequestStream())
                    {
                        // Copy the memory stream into the http request
                        stm.Position = 0;
                        Byte[] tmpBuffer = new Byte[stm.Length];
                        stm.Read(tmpBuffer, 0, tmpBuffer.Length);
                        requestStm.Write(tmpBuffer, 0, tmpBuffer.Length);
                    }
                }

                String responseXML = null;

                // Post the request to the server
                using (var response = httpRequest.GetResponse())
                using (Stream s = response.GetResponseStream())
                using (var reader = new StreamReader(s))
                {
                    responseXML = reader.ReadToEnd();
                }

                try
                {
                    // Response is in XML so parse it
                    if (responseXML != null)
                    {
                        var statusParser = new XMLWrapper();
                        statusParser.LoadXml(responseXML);

                        statusParser.FindChild2("RESPONSE");
                        // Success means the RESPONSE element carries STATUSCODE 1. A missing or
                        // non-numeric code lands in the catch and counts as failure. Exceptions
                        // from the request itself aren't caught here and reach the caller's catch.
                        returnValue = (1 == Byte.Parse(statusParser.GetAttrValue("STATUSCODE"), _culture));
                    }
                }
                catch
                {
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Logs and item into the metrics
        /// </summary>
        /// <param name="area">refers to Area the action took place</param>
        /// <param name="action">refers to the action item</param>
        /// <param name="result">refers to the result of the action</param>
        public void LogItem(String area, String action, String result)
        {

            // get configuration.ini setting
            string bOnCustomCalls = MiteVel.Utilities.VCUtilities.VCCommonFunc.GetRegistryValue("DisableMetrics");
            // Any non-empty DisableMetrics value turns logging off. Entries are then dropped, not
            // queued.
            if (string.IsNullOrEmpty(bOnCustomCalls))
            {

                DateTime now = DateTime.Now;
                // The date is written as MM/dd/yy, e.g. "01/22/11". DeleteOldNodes and
                // GetCallCenterServerURL parse this exact form, so the format must stay in step
                // with them.
                String date = String.Format(_culture, @"{0:D2}/{1:D2}", now.Month, now.Day) +
                              @"/" + now.Year.ToString(_culture).Substring(2, 2);
                String time = String.Format(_culture, @"{0:D2}:{1:D2}:{2:D2}", now.Hour, now.Minute, now.Second);

                // Fields are separated by '|', and InsertItem splits on it. A '|' inside area,
                // action or result shifts later fields, and the extra parts become attributes P1,
                // P2 and so on.
                _log.Add(date + "|" + time + "|" + area + "|" + action + "|" + result);
            }
        }

        public void UpdateMetrics()
        {
            // The mutex and file I/O are skipped when nothing is queued.
            if (_log.Count > 0 ||_moreInfo.Count > 0) //Control resource, but batch Deletes can fill this up
            {
                //Need to try a mutex
                bool createNew;
                using (Mutex mutex = new Mutex(true, @"MetricsMutex", out createNew))
                {
                    if (!createNew)
                    {
                        createNew = mutex.WaitOne();
                    }

                    if (createNew) //Able to lock
                    {
                        try
                        {
                            //Load the file in case other app has added
                            // Read or create the metrics file
                            bool canDo;

                            // The file is re-read under the mutex so that entries added by other
                            // processes are kept. A missing file starts with a fresh Information
                            // header.
                            if (File.Exists(_fileName))
                            {
                                //Lock the xml structure down this will make it so all log entries are inserted into place
                                canDo = LoadFile();
                            }
                            else
                            {
                                canDo = SetInfo();
                            }

                            if (canDo)
                            {
                                // Without an app name and version, entries have no Log node to go
                                // to. The file is saved, but the queues are kept, because they are
                                // cleared only after a successful save.
                                if (!String.IsNullOrEmpty(_appName) && !String.IsNullOrEmpty(_appVer))
                                {
                                    foreach (String s in _log)
                                    {
                                        InsertItem(s);
                                    }

                                    foreach (String s in _moreInfo)
                                    {
                                        InsertMoreInfo(s);
                                    }
                                }

                                // Queues are cleared only after a successful write, so a failed
                                // save leaves the entries for the next call.
                                if (SaveFile())
                                {
                                    _log.Clear();
                                    _moreInfo.Clear();
                                }
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            } //_log.Count > 0
        }

        /// <summary>
        /// Performs two functions
        /// 1. Converts a string to a byte array, so it can be Gzipped correctly
        /// Be careful, if just trying to zip a string use the other method below
        /// </summary>
        /// <param name="value">The string to convert to byte array</param>
        /// <returns>The byte array</returns>
        private static byte[] ZipStringToArray(String value)
        {
            // Each char is widened to a 4-byte little-endian Int32 before compression, so "AB"
            // becomes 8 bytes: 41 00 00 00 42 00 00 00. UnzipString reads the data back in steps
            // of 4 bytes and depends on this layout.
            Byte[] tmpBuffer = new Byte[value.Length * 4];

            Int32 offset = 0;
            foreach (char c in value.ToCharArray())
            {
                Byte[] b1 = BitConverter.GetBytes(Convert.ToInt32(c));
                tmpBuffer[offset++] = b1[0];
                tmpBuffer[offset++] = b1[1];
                tmpBuffer[offset++] = b1[2];
                tmpBuffer[offset++] = b1[3];
            }

            using (var memory = new MemoryStream())
            {
                using (var gz = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gz.Write(tmpBuffer, 0, tmpBuffer.Length);
                }
                Byte[] zipBuffer = memory.ToArray();

                var retVal = new StringBuilder(zipBuffer.Length);


                foreach (Byte b in zipBuffer)
                {
                    retVal.Append((char)b);
                }

                return zipBuffer;
            }
        }

        /// <summary>
        /// Converts the string to a ZIP file
        /// Pay attention it returns a string, if need just byte arrays use method ZipStringArray
        /// </summary>
        /// <param name="value">string to convert to a zipped string</param>
        /// <returns>The zipped string</returns>
        private static String ZipString(String value)
        {
            // Same 4-bytes-per-char layout as ZipStringToArray. The compressed bytes are then
            // carried as one char per byte, so SaveFile can pass a string to Encrypt and LoadFile
            // can reverse it byte for byte.
            Byte[] tmpBuffer = new Byte[value.Length * 4];

            Int32 offset = 0;
            foreach (char c in value.ToCharArray())
            {
                Byte[] b1 = BitConverter.GetBytes(Convert.ToInt32(c));
                tmpBuffer[offset++] = b1[0];
                tmpBuffer[offset++] = b1[1];
                tmpBuffer[offset++] = b1[2];
                tmpBuffer[offset++] = b1[3];
            }

            // Open a temporary memory stream and apply a zip filter to it
            using (var memory = new MemoryStream())
            {
                using (var gz = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gz.Write(tmpBuffer, 0, tmpBuffer.Length);
                }

                // Read the zipped data back into a string
                Byte[] zipBuffer = memory.ToArray();

                var retVal = new StringBuilder(zipBuffer.Length);

                foreach (Byte b in zipBuffer)
                {
                    retVal.Append((char)b);
                }

                return retVal != null ? retVal.ToString() : null;
            }
        }

        /// <summary>
        /// UnZips the incoming string. Assumes string compressed with ZipString
        /// </summary>
        /// <param name="value">The string that needs unzipping</param>
        /// <returns>The unzipped string</returns>
        private static String UnzipString(String value)
        {
            // Each char is cast back to one byte. This only round-trips because ZipString stored
            // each byte as a char in the range 0–255.
            Byte[] retVal = new Byte[value.Length];

            int i = 0;
            foreach (char c in value.ToCharArray())
            {
                retVal[i++] = (Byte)c;
            }

            using (var memoryCompressed = new MemoryStream(retVal))
            using (var memoryUncompressed = new MemoryStream())
            {
                Byte[] cbuffer = new byte[1024];

                memoryCompressed.Position = 0;

                using (var useme = new GZipStream(memoryCompressed, CompressionMode.Decompress, true))
                {
                    int rSize;
                    while ((rSize = useme.Read(cbuffer, 0, cbuffer.Length)) > 0)
                    {
                        memoryUncompressed.Write(cbuffer, 0, rSize);
                    }
                }

                var uncompDataBytes = memoryUncompressed.ToArray();
                var uncompDataString = new StringBuilder(uncompDataBytes.Length);

                // The step of 4 matches the Int32-per-char layout written by ZipString. A length
                // that isn't a multiple of 4 makes ToInt32 throw on the last partial group.
                for (int j = 0; j < uncompDataBytes.Length; j += 4)
                {
                    // Convert it back to an int into a character
                    Int32 val = BitConverter.ToInt32(uncompDataBytes, j);

                    uncompDataString.Append((char)val);
                }

                return uncompDataString != null ? uncompDataString.ToString() : null;
            }
        }

        /// <summary>
        /// Loads the metrics file into the XML
        /// @Zipped
        /// </summary>
        // Return True if SUCCESS
        private static Boolean LoadFile()
        {
            bool toDeleteOldNodes;
            Boolean returnValue = true;

            //Make sure it's not too big
            try
            {
                FileInfo fi = new FileInfo(_fileName);
                // Old entries are pruned only when both conditions hold: the file was created more
                // than 60 days ago and it is over 1,000,000 bytes. A large but new file, or an old
                // but small one, is left intact.
                toDeleteOldNodes = (((DateTime.Now) - File.GetCreationTime(_fileName)).Days > 60) && (fi.Length > 1000000);
            }
            catch
            {
                toDeleteOldNodes = false;
            }

            var myEncrytion = Aes.CreateAESEncryptionObject();

            try
            {
                String c = myEncrytion.Decrypt(File.ReadAllText(_fileName));

                returnValue = _rep.LoadXml(UnzipString(c));
                // An unparsable file is deleted and replaced with a fresh Information header.
                // Pruning is then skipped, because the new tree has no log entries.
                if (!returnValue) //if Can't load it, just create a new one, it can't be worse
                {
                    File.Delete(_fileName); //bad file
                    returnValue = SetInfo();
                    if (toDeleteOldNodes)
                    {
                        toDeleteOldNodes = false;
                    }
                }
            }
            catch //Decrypt failed
            {
                // A decrypt or unzip failure returns false without deleting the file, so callers
                // don't save over it.
                returnValue = false;
            }

            // Clear old tags on the Application
            if (returnValue)
            {
                if (toDeleteOldNodes)
                {
                    DeleteOldNodes();
                }
            }



            return returnValue;
        }

        private static void DeleteOldNodes()
        {
            //Find the app attr
            Boolean appExists = false;

			_rep.FirstChild2();
            // Pruning applies only to the Log node whose AppName and version match this process.
            // If none matches, nothing is removed.
            do
            {
                if (_appName == _rep.GetAttrValue("AppName") && _appVer == _rep.GetAttrValue("version"))
                {
                    // Found a match so keep it
                    appExists = true;
                }
            }
            while (!appExists && _rep.NextSibling2());


            if (appExists)
            {
                UInt16 numNodes = (UInt16)_rep.NumChildren; ushort ctr = 0;
                UInt16 i = 0;

                // At most one tenth of the children can be removed in one pass. For example, with
                // 50 nodes the loop stops after 5 removals. Removed nodes are not counted again in
                // the bound i < numNodes - ctr, and i isn't advanced after a removal, presumably
                // because the following child moves into slot i.
                while (((10 * ctr) < numNodes) && (i < numNodes - ctr)) //Cap in case many bad, they can't overload us
                {
                    try
                    {
                        // Only LogInfo dates in MM/dd/yy form older than 30 days are removed. An
                        // entry whose date is missing or unparsable lands in the catch and is
                        // kept.
                        if (((DateTime.Now) - DateTime.ParseExact(_rep.GetChild(i).GetAttrValue("Date"),
                            "MM/dd/yy", _culture)).Days > 30)
                        {
                            XMLWrapper curr = _rep.GetChild(i);
                            curr.Clear(); //destroy it
                            ++ctr;
                        }
                        else
                        {
                            ++i;
                        }
                    }
                    catch
                    {
                        ++i;
                    }
                }
            }

			_rep.GetRoot2();
        }

        /// <summary>
        /// Saves the updated XML to the metrics file
        /// @Zipped
        /// </summary>
        // Return True if SUCCESS
        private static Boolean SaveFile()
        {
                var returnValue = false;

                var myEncrytion = Aes.CreateAESEncryptionObject();

                _rep.GetRoot2();

                try
                {
                    var use = ZipString(_rep.SaveXmlToString());

                    File.WriteAllText(_fileName, myEncrytion.Encrypt(use));

                    returnValue = true;
                }
                catch
                {
                }

                return returnValue;
        }

        /// <summary>
        /// Sets a specific key value in the registry
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        private void SetRegistry(String keyName, String keyValue)
        {
			RegistryKey key = Registry.LocalMachine.CreateSubKey(_keyMetr);
			if (key != null) key.SetValue(keyName, keyValue, RegistryValueKind.String);
        }

        /// <summary>
        /// Reads a specific key from the registry
        /// </summary>
        /// <param name="keyName">the key to be read</param>
        /// <param name="keyValue">the string that the value will be stored into</param>
        // Return True if SUCCESS
		private static Boolean ReadRegistry(String keyName, out String keyValue)
		{
            Boolean returnValue = false;
            keyValue = String.Empty;
            RegistryKey key = null;
            //Try the short key location first
            try
            {
                // A non-empty value from this key wins. The second key is read only when this one
                // is missing or empty.
                key = Registry.LocalMachine.OpenSubKey("Software\\Sony\\Metrics");
                if (key != null)
                {
                    keyValue = key.GetValue(keyName) as String;
                    key.Close();
                }
            }
            catch
            {
            }
            //If not found, look in the other location
			if (String.IsNullOrEmpty(keyValue))
			{
				try
				{
                    key = Registry.LocalMachine.OpenSubKey(_keyMetr);
                    if (key != null)
                    {
                        keyValue = key.GetValue(keyName) as String;
                        key.Close();

                        returnValue = !string.IsNullOrEmpty(keyValue);
                    }
				} 
				catch
				{
				}
			}
            else //Found it in the first location
            {
                returnValue = true;
            }

            return returnValue;
        }

		/// <summary>
        /// Sets the primary data points for the metrics report
		/// </summary>
		// Return True if SUCCESS
		private static Boolean SetInfo()
		{
			String OS = "";
			String OSVER = "";
			String MODEL = "";
    		String GUID = "";
			bool returnValue = false;

    		// find OS name
			try
			{
				ManagementClass mc = null;
				ManagementObjectCollection returnCollection = null;

                // Determine what the OS name is
				if (String.IsNullOrEmpty(_OS))
				{
                    // WMI is queried only when no override was set. Any WMI failure falls back to
                    // the overrides, which may be empty.
                    using (ManagementClass mgmtClass = mc = new ManagementClass("Win32_OperatingSystem"))
                    {
                        returnCollection = mc.GetInstances();
                        foreach (ManagementObject managementObject in returnCollection)
                        {
                            //Caption includes XP vs Vista, etc, without the need for the service pack #
                            if (managementObject["Caption"] != null)
                            {
                                OS = managementObject["Caption"].ToString().Trim();
                                break;
                            }
                        }
                    }
				}
				else
				{
					OS = _OS;
				}

                // Determine what the model number is
				if (String.IsNullOrEmpty(_Model))
				{
                    using (ManagementClass mgmtClass1 = mc = new ManagementClass("Win32_ComputerSystem"))
                    {
						returnCollection = mc.GetInstances();
						foreach (ManagementObject managementObject in returnCollection)
						{
							if (managementObject["Model"] != null)
								{
                                MODEL = managementObject["Model"].ToString().Trim();
                                break;
                            }
                        }
                    }
				}
				else
				{
					MODEL = _Model;
				}
    		}
            catch
            {
				OS = _OS;
				MODEL = _Model;
    		}

			try
			{
				if (!ReadRegistry("GUID", out GUID ))
				{
					GUID = _GUIDForMetrics; //Use provided over-ride (static cache)
				}


				// Get the Version Information
				OperatingSystem OSInfo = System.Environment.OSVersion;

				OSVER = OSInfo.Version.Major.ToString(_culture) + "." + OSInfo.Version.Minor.ToString(_culture) +
						   "." + OSInfo.Version.Build.ToString(_culture);

				// Clear the existing definitions
				_rep.Clear();

                _rep.Tag = "root";
				_rep.AddAttribute("version", XMLversion);

                _rep.NewChild("Information", "");
				_rep.FirstChild2();

				_rep.NewChild ("GUID", GUID);
				_rep.NewChild ("Model", MODEL);
                _rep.NewChild("Region", _progLocation);
                _rep.NewChild("Lang", _progLang);
				_rep.NewChild ("OS", OS);
				_rep.NewChild ("OSVersion", OSVER);
        		returnValue = true;
    		}
            catch
            {
    		}

    		// Every tree-building helper leaves the cursor at the root, and callers rely on this.
    		_rep.GetRoot2();
            
			return returnValue;
		}

        public void AddMoreInfo(String name, String value)
        {
            _moreInfo.Add(name + "|" + value);
        }

        private static void InsertMoreInfo(String s)
        {
            // A value containing '|' is cut at the first one. A name that is already present is
            // left unchanged, so the first value recorded wins.
            String[] items = s.Split('|');
            if (!String.IsNullOrEmpty(items[0]) && _rep.FindChild2("Information"))
            {
                if (!_rep.FindChild2("MoreInfo"))
                {
                    _rep.NewChild("MoreInfo", "");
                    _rep.FindChild2("MoreInfo");
                }
                else
                {
                    _rep.FirstChild2();
                    do
                    {
                        if (items[0] == _rep.GetAttrValue("Name"))
                        {
                            _rep.GetRoot2();
                            return;
                        }
                    } while (_rep.NextSibling2());
                    // After the sibling scan the cursor is on the last Item, so it goes up to
                    // MoreInfo before adding a new child.
                    _rep.GetParent(); //Back up to the MoreInfo level
                }
                var XMLTmp = _rep.NewChild("Item", "");
                XMLTmp.AddAttribute("Name", items[0]);
                XMLTmp.AddAttribute("Value", items[1]);
            }
            _rep.GetRoot2();
        }


        /// <summary>
        /// Inserts an event item into the metrics file
        /// </summary>
        /// <param name="item">the log item</param>
        private static void InsertItem(String item)
        {
            // Parse log entry
            String[] items = item.Split('|');

            bool bFound = false;

            // Runs at most twice. When no matching Log node is found one is created, and the next
            // pass finds it and leaves the cursor on it.
            while (!bFound)
            {
                //Find the app attr
                _rep.FirstChild2();
                do
                {
                    if (_appName == _rep.GetAttrValue("AppName") && _appVer == _rep.GetAttrValue("version"))
                    {
                        // Found a match
                        bFound = true;
                        break;
                    }
                }
                while (_rep.NextSibling2());

                if (!bFound)
                {
                    _rep.GetRoot2();
                    XMLWrapper appLogOut = _rep.NewChild("Log", "");
                    appLogOut.AddAttribute("AppName", _appName);
                    appLogOut.AddAttribute("version", _appVer);
                }
            }

            // Update the Information
            XMLWrapper logCreate = _rep.NewChild("LogInfo", "");

			for (Int32 i = 0; i < items.Length; ++i )
			{
				switch (i)
				{
					case 0:
                        logCreate.AddAttribute("Date", items[0]);
						break;

					case 1:
                        logCreate.AddAttribute("Time", items[1]);
						break;

					case 2:
                        logCreate.AddAttribute("Area", items[2]);
						break;

					case 3:
                        logCreate.AddAttribute("Action", items[3]);
						break;

					case 4:
                        logCreate.AddAttribute("Result", items[4]);
						break;

					default:
                        // Fields beyond the fifth become P1, P2 and so on, e.g. the sixth field
                        // becomes P1.
                        logCreate.AddAttribute("P" + (i - 4).ToString(_culture), items[i]);

						break;
				}
			}
			_rep.GetRoot2();
        }
        /// <summary>
        /// Adds callcenter data into XML
        /// </summary>
        /// <param name="callData"></param>
        /// <returns></returns>
        private bool AddCallCenterData(string callData)
        {
            bool returnValue = true;
            XMLWrapper callDataXML = new XMLWrapper();

            if (!callDataXML.LoadXml(callData))
            {
                returnValue = false;
            }
            else
            {
                _rep.GetRoot2();
                // The call data is added under the root, next to Information and the Log nodes.
                _rep.AddChildTree(callDataXML);
                _rep.GetRoot2();
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the call center URL template from Contacts.xml
        /// Replaces [ModelNumber] [SerialNumber] [startDate] [endDate] with actual values
        /// </summary>
        /// <param name="url"> url with parameters for model ,serislnumber and dates</param>
        /// <returns></returns>
        private bool GetCallCenterServerURL(ref string url, string modelName, string serialNumber)
        {
            bool returnValue = true;
            MiteVel.Utilities.KeyUtilities.XMLWrapper contactsXml = new MiteVel.Utilities.KeyUtilities.XMLWrapper();
            MiteVel.Utilities.VCUtilities.VCCommonFunc vcCmF = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance;
            String ContactFilePath = vcCmF.LanguagePath + "\\Contacts.xml";
            bool bLoaded = contactsXml.LoadXmlFile(ContactFilePath);

            // Because url is passed by ref, a null reference here means there is nothing to fill
            // in.
            if (url == null)
            {
                returnValue = false;
            }
            else if (!bLoaded)
            {
                returnValue = false;
            }
            else
            {
                bool bFound = false;

                contactsXml.FindChild2("SupportSection");
                bFound = contactsXml.FindChild2("CallCenter");

                if (!bFound)
                {
                    returnValue = false;
                }
                else
                {
                    url = contactsXml.Content;
                    // CallCenter content may begin with a line break or indentation in
                    // Contacts.xml. This is stripped before the template is checked for emptiness.
                    url = url.TrimStart("\r\n".ToCharArray());
                    url = url.TrimStart();

                    if (String.IsNullOrEmpty(url))
                    {
                        returnValue = false;
                    }
                    else if (String.IsNullOrEmpty(modelName))
                    {
                        returnValue = false;
                    }
                    else if (String.IsNullOrEmpty(serialNumber))
                    {
                        returnValue = false;
                    }
                }
            }

            if (returnValue)
            {

                try
                {
                    string sDate = string.Empty;
                    // Formatting as MM/dd/yy and parsing back drops the time of day, so
                    // comparisons with log dates (which also have no time) are by date only.
                    string sToday = DateTime.Now.ToString("MM/dd/yy", _culture);
                    DateTime dtToday = Convert.ToDateTime(sToday, _culture);
                    //Initialize dates with todays date. Later we compare the date values from log element and assign appropriately to startdate and enddate.
                    DateTime dtStartDate = dtToday;
                    DateTime dtDateToCompare = dtToday;
                    DateTime dtEndDate = dtToday;
                    //Iterate through all log entries in order to get startdate and enddate
                    _rep.GetRoot2();
                    _rep.FirstChild2();
                    int iCompareRes = 0;
                    string endDate;
                    string startDate = string.Empty;
                    bool bLoggingExists = false; //If log element not exists, return from here.
                    do
                    {
                        if ("Log" == _rep.Tag)
                        {
                            bLoggingExists = true;

                            if (_rep.FirstChild2())  //Loginfo
                            {

                                do
                                {
                                    sDate = _rep.GetAttrValue("Date");// dt like "01/22/11"

                                    if (!(string.IsNullOrEmpty(sDate)))
                                    {
                                        dtDateToCompare = Convert.ToDateTime(sDate, _culture);
                                        break;
                                    }
                                }
                                while (_rep.NextSibling2());

                                // Only the first dated LogInfo under each Log node is compared, so
                                // the start date is the earliest of those first dates, never later
                                // than today. The end date stays today. For example, first dates
                                // 01/22/11 and 03/05/11 give startDate 01-22-2011.
                                iCompareRes = DateTime.Compare(dtStartDate, dtDateToCompare);

                                if (1 == iCompareRes)
                                {
                                    dtStartDate = dtDateToCompare;
                                }

                                // The result of GetParent is assigned back to _rep, so the sibling
                                // walk continues from the Log node.
                                _rep = _rep.GetParent();
                            }
                        }
                    } while (_rep.NextSibling2());

                    // Without any Log node there is no date range, so the call-center request is
                    // skipped.
                    if (!bLoggingExists)
                    {
                        returnValue = false;
                    }
                    else
                    {
                        //Replace [startDate] and [endDate] with valid dates
                        startDate = dtStartDate.ToString("MM-dd-yyyy", _culture);
                        endDate = dtEndDate.ToString("MM-dd-yyyy", _culture);


                        StringBuilder newURL = new StringBuilder(url);
                        newURL.Replace("[ModelNumber]", modelName);
                        newURL.Replace("[SerialNumber]", serialNumber);
                        newURL.Replace("[startDate]", startDate);
                        newURL.Replace("[endDate]", endDate);
                        url = newURL.ToString();

                    }
                }
                catch
                {
                    returnValue = false;
                }

            }
            return returnValue;
        }

        private bool GetCallCenterDataFromServer(string url, ref string callCenterStream)
        {
            bool returnValue = false;

            if (!string.IsNullOrEmpty(url) && callCenterStream != null)
            {
                // The process-wide certificate callback is saved and, in finally, restored, so the
                // stricter check installed below applies only to this request.
                System.Net.Security.RemoteCertificateValidationCallback tmpCertHandler = ServicePointManager.ServerCertificateValidationCallback;

                Uri urlServer = new Uri(url);

                if (urlServer.Scheme == Uri.UriSchemeHttps)
                {
                    // The replacement callback accepts a server certificate only when there are no
                    // SSL policy errors at all.
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
                }

                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                    request.Method = "GET";
                    request.KeepAlive = false;
                    request.UserAgent = _userAgent;
                    request.Credentials = new NetworkCredential(@"<metrics-user>", PasswordManager.GetNetworkPassword());
                    // Create a response and wait for it to come back.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    // Get a reference to the stream being returned.
                    Stream stream = response.GetResponseStream();

                    // Send the stream to the stream reader to read the response.
                    StreamReader sr = new StreamReader(stream);

                    // Read the data into the stream
                    callCenterStream = sr.ReadToEnd();
                    returnValue = true;
                    response.Close();
                    sr.Dispose();
                }
                catch
                {
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback = tmpCertHandler;
                }

                if (returnValue)
                {
                    _rep.GetRoot2();
                    //If already there.. replacing it
                    if (_rep.FindChild2("CustomerCalls")) // to avoid duplicate insertion
                    {
                        _rep.ClearCurrentChild();
                    }
                    _rep.GetRoot2();

                    XMLWrapper callCenter = new XMLWrapper();

                    returnValue = callCenter.LoadXml(callCenterStream);

                    if (returnValue)
                    {
                        // The fetched document must have CustomerCalls as its root and at least
                        // one child, otherwise it isn't merged.
                        if (callCenter.Tag != "CustomerCalls")
                        {
                            returnValue = false;
                        }
                        // Check validity of callCenterXml to make sure it can be imported in metrics file
                        else
                        {
                            if (callCenter.NumChildren == 0)
                            {
                                returnValue = false;
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool validPolicy = false;

            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                validPolicy = true;
            }

            return validPolicy;
        }
    }
}

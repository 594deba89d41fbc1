/*
 * Decides when the accumulated metrics files should be sent, and uploads them, doing the real work
 * only inside the agent process. Other processes forward UploadMetrics over the named-pipe proxy,
 * and the agent's service calls back into this class. In the agent, DoUploadMetrics re-checks the
 * timing and eligibility rules, then sends any pre-existing metrics file and logs call-center data
 * fetched from a URL built out of Contacts.xml. It then gzips and uploads each intel file, newest
 * first. Success is stored in the registry as the last upload date and failure sets a retry date;
 * the checks share _currentDateTime and may delete reports as a side effect.
 */
using MetricsPhilatelistAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.Password;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.WcfHelper;
using MiteVel.Utilities.KeyUtilities;
using System.ComponentModel.Composition;

namespace MetricsPhilatelistBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMetricsSaveUpload))]
    public class MetricsUpload: MetricsBase, IMetricsSaveUpload
    {
        /// <summary>
        /// The reference time for every date comparison and every upload file name. UploadMetrics
        /// or TimeToUpload sets it before any check runs.
        /// </summary>
        private DateTime _currentDateTime;
        private string _formattedDateTime;
        /// <summary>
        /// Read by UploadEnabledForRegion and then consulted by UploadIntelMetrics in the same
        /// pass.
        /// </summary>
        private string _metricsServerStatus;

        /// <summary>
        /// Exceptions from either branch are swallowed, so the caller never learns whether the
        /// upload happened.
        /// </summary>
        public void UploadMetrics(DateTime currentDateTime)
        {
            try
            {
                if(AppCore.HostProcess == VCHostProcess.agent)
                {
           	 		_currentDateTime = currentDateTime;
					_formattedDateTime = MetricsUtility.FormatDate(_currentDateTime);
					DoUploadMetrics();
                }
                else
                {
		            VCCommonFunc.Instance.OpenVCAgentServic();
                    MetricsWCF.MetricsProxy metrics = new MetricsWCF.MetricsProxy();
                    // WaitForEvent replaces the instance through ref, so the local variable ends
                    // up pointing at the proxy that actually opened. The call and Close only
                    // happen when that open succeeded.
                    if(MetricsWCF.MetricsProxy.WaitForEvent(ref metrics))
                    {
                        metrics.UploadMetrics(currentDateTime);
                        metrics.Close();
                    }
                }
            }
            catch
            {
                // We don't want to cause PELVOVAN Care to crash if this doesn't work.
            }
        }

        /// <summary>
        /// Both halves must pass. Because &amp;&amp; short-circuits, the collection checks and
        /// their side effects run only once the upload interval has expired.
        /// </summary>
        public bool TimeToUpload(DateTime currentDateTime)
        {
            _currentDateTime = currentDateTime;

            return UploadTimeExpired() && MetricsCollectionAllowed();
        }

        private bool UploadTimeExpired()
        {
            string uploadNow = VCCommonFunc.GetRegistryValue("UploadNow");

            DateTime lastUploadDate = GetLastUploadDate();

            // The comparison is strict: with the last upload at day 0, day 30 gives false and day
            // 31 gives true. A registry UploadNow value of 1 skips the interval.
            return (uploadNow == "1" || lastUploadDate.AddDays(30) < _currentDateTime);
        }

        private void UploadPreExistingMetricsFile()
        {
            try
            {
                // The file is deleted only after a successful upload, so a failed one stays for
                // the next pass. Errors are swallowed so that the intel upload still runs.
                if(Upload("VM", VCPathManager.MetricsFilePath ))
                {
                    DeleteFile( VCPathManager.MetricsFilePath );
                }
            }
            catch(Exception)
            {
            }
        }

		private void DoUploadMetrics()
		{
            // TimeToUpload is evaluated again here, which also refreshes the _metricsServerStatus
            // that UploadIntelMetrics reads.
            if(TimeToUpload(_currentDateTime))
			{
                UploadPreExistingMetricsFile();
                // The call-center data joins the metrics log before the intel files are sent. An
                // exception from it propagates to UploadMetrics and skips the intel upload and
                // both registry updates.
                LogCallCenterData();

                if(UploadIntelMetrics())
                {
                    // we uploaded successfully.  We want to set our last upload
                    // date to our current date, and make sure we don't attempt
                    // the upload again for some time.
                    SetRegistryDate("LastUploadDate", _currentDateTime);
                    // Clearing UploadNow stops the forced path in UploadTimeExpired from firing on
                    // the next check.
                    VCCommonFunc.DeleteRegistryValue("UploadNow");
                }
                else
                {
                    // we failed to upload.  We don't want to cause PELVOVAN Care to crash here.
                    // set our retry time and go on about our business.
                    SetRetryDate(_currentDateTime);
                }
            }
		}

        /// <summary>
        /// Requires the CustomerCalls feature, a URL and a validated, non-blank server reply. The
        /// whole XML reply becomes the Action of one CallCenterData entry, so its text becomes a
        /// single metric key.
        /// </summary>
        private void LogCallCenterData()
        {
            IConfigurationMgr configurationService = AppCore.ApplicationService.GetInstanceOf<IConfigurationMgr>();

            if (!configurationService.IsFeatureAvailable("CustomerCalls"))
            {
                return;
            }

            string url = GetCallCenterServerURL();

            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            string serverCallCenterData = GetCallCenterDataFromServer(url);

            if (string.IsNullOrWhiteSpace(serverCallCenterData))
            {
                return;
            }

            MetricsLog log = new MetricsLog();
            BaseMetricEntry entry = null;
            entry = new BaseMetricEntry() { Area = "CallCenterData", Action = serverCallCenterData };
            log.LogItem(entry);
        }

        /// <summary>
        /// A missing registry value is seeded with the current time and written back, so the first
        /// check starts a fresh 30-day interval instead of uploading at once. The call-center URL
        /// and old-file checks also call this method, so they can seed the value too.
        /// </summary>
        private DateTime GetLastUploadDate()
        {
            DateTime? lastUploadDate = GetRegistryDate("LastUploadDate");

            if (!lastUploadDate.HasValue)
            {
                lastUploadDate = _currentDateTime;
                SetRegistryDate("LastUploadDate", _currentDateTime);
            }

            return lastUploadDate.GetValueOrDefault(_currentDateTime);
        }

        /// <summary>
        /// Keeps the language path from its last langregion match to the end, matched
        /// case-insensitively under the current culture. For a path ending in LangRegion\x, the
        /// result is the program-data path followed by Contact\LangRegion\x\Contacts.xml. With no
        /// match, the region part is empty.
        /// </summary>
        private string GetContactPath(string path)
        {
            string contactPath = string.Empty;
            string langRegion = string.Empty;

            int langRegionIndex = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (langRegionIndex != -1)
            {
                langRegion = path.Substring(langRegionIndex);
            }

            StringBuilder pathBuilder = new StringBuilder(VCPathManager.VCProgramDataPath);
            pathBuilder.Append("Contact\\");
            pathBuilder.Append(langRegion);
            pathBuilder.Append("\\Contacts.xml");
            contactPath = pathBuilder.ToString();

            return contactPath;
        }

        /// <summary>
        /// Returns null unless the model, the serial number, a loadable contact file and a
        /// non-blank CallCenter entry are all present. Only the CallCenter lookup decides the
        /// outcome.
        /// </summary>
        private string GetCallCenterServerURL()
		{
			DateTime callCenterLastUploadDate = GetLastUploadDate();
			string model = string.Empty;
			string serialNumber = string.Empty;;

			SystemInformationWrapper.Instance.GetModelName(ref model);
			SystemInformationWrapper.GetSerialNumber(ref serialNumber);

			if (String.IsNullOrEmpty(model) || String.IsNullOrEmpty(serialNumber))
			{
				return null;
			}

			XMLWrapper xmlNodeWrapper = new XMLWrapper();
			var cf = VCCommonFunc.Instance;
			string contactFilePathname = GetContactPath(cf.LanguagePath);

			if (!xmlNodeWrapper.LoadXmlFile(contactFilePathname))
			{
				return null;
			}

			xmlNodeWrapper.FindChild2("SupportSection");

			if (!xmlNodeWrapper.FindChild2("CallCenter"))
			{
				return null;
			}

            string url = xmlNodeWrapper.Content;

            // Leading CR and LF characters are removed first, then any other leading whitespace,
            // so a URL written on its own line in the XML still works. Trailing whitespace stays.
            url = url.TrimStart(new char[2] { '\r', '\n' });
   		    url = url.TrimStart();

		    if(string.IsNullOrEmpty(url))
		    {
			    return null;
		    }

            // The window runs from the last upload to now. Both dates are written month-day-year
            // with hyphens in the US culture, so the format does not depend on the locale.
            string callCallCenterLastUploadDate = callCenterLastUploadDate.ToString("MM-dd-yyyy", MetricsUtility.USCulture);
            string callCallCenterNextUploadDate = _currentDateTime.ToString("MM-dd-yyyy", MetricsUtility.USCulture);

            StringBuilder tempUrl = new StringBuilder(url);
            // Each placeholder is replaced wherever it occurs, and a template that lacks one keeps
            // its text unchanged.
            tempUrl.Replace("[ModelNumber]", model);
            tempUrl.Replace("[SerialNumber]", serialNumber);
            tempUrl.Replace("[startDate]", callCallCenterLastUploadDate);
            tempUrl.Replace("[endDate]", callCallCenterNextUploadDate);

            url = tempUrl.ToString();

		    return url;			
		}

		private string GetCallCenterDataFromServer(string url)
		{
			string strCallCenterData = string.Empty;

			if(String.IsNullOrEmpty(url))
			{
				return null;
			}

            // ServerCertificateValidationCallback is process-wide, so the previous callback is
            // saved and restored in finally, and the check below applies only to this request.
            // Plain HTTP keeps the existing callback.
            RemoteCertificateValidationCallback callbackBeforeValidation = ServicePointManager.ServerCertificateValidationCallback;
            // Use our own verification process if the URL is for an HTTPS connection.
            Uri url2 = new Uri(url);
            if (url2.Scheme == Uri.UriSchemeHttps)
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            }
	        try
            {
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				httpWebRequest.Method = "GET";
				httpWebRequest.KeepAlive = false;
				httpWebRequest.UserAgent = MetricsUtility.UserAgent;

                httpWebRequest.Credentials = new NetworkCredential("METRICS_USER_PLACEHOLDER", PasswordManager.GetNetworkPassword());
				// Any failure returns null, including a non-success HTTP status, which GetResponse
				// raises as a WebException.
				HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream dataStream = httpWebResponse.GetResponseStream();
				StreamReader reader = new StreamReader(dataStream);
				strCallCenterData = reader.ReadToEnd();
				httpWebResponse.Close();
				reader.Dispose();
			}
			catch
			{
				return null;
			}
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = callbackBeforeValidation;
            }
		
		    // The reply counts only if it parses as XML with a CustomerCalls root that holds at
		    // least one child. The raw string is returned, not the parsed form.
		    XMLWrapper xmlWrapper = new XMLWrapper();

            if(!xmlWrapper.LoadXml(strCallCenterData))
            {
			    return null;
            }

		    if(xmlWrapper.Tag != "CustomerCalls")
		    {
			    return null;
		    }

		    if(xmlWrapper.NumChildren == 0)
		    {
			    return null;
		    }

		    return strCallCenterData;				
		}
        /// <summary>
        /// Accepts the server certificate only when the platform reported no policy errors at all.
        /// </summary>
        bool ValidateServerCertificate(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
        }

		/// <summary>
		/// Reaching this point means TimeToUpload returned true, so every check in
		/// MetricsCollectionAllowed ran and the status field is set. An empty list counts as
		/// success, so the last-upload date still advances. Each file is deleted right after its
		/// own upload, so a failure leaves that file and all older ones for the next attempt.
		/// </summary>
		private bool UploadIntelMetrics()
		{
			// get list of files NOT FROM TODAY.  We don't want to 
			// upload files that may still be getting written to.
			FileInfo[] fiArray = GetIntelFiles();

			// The status is set by UploadEnabledForRegion; that call is made during
			// TimeToUpload.
			if (_metricsServerStatus.Equals("false"))
			{
				// We don't want a bunch of old files hanging around and eating
				// up space, delete all but the most recent file.
				RemoveExcessIntelFiles(fiArray);
				return false;
			}

			if (fiArray.Length == 0)
			{
				// nothing to upload
				return true;
			}

			// Sort the files by lastWriteTime, with most recent at the front.
            Array.Sort(fiArray, (FileSystemInfo a, FileSystemInfo b) =>
            {
                // Comparing b with a reverses the order, so the latest LastWriteTime comes first.
                return b.LastWriteTime.CompareTo(a.LastWriteTime);
            }
            );
     

			string prePend = MetricsBase.GetPreName();

			// Try to upload all the files in the list by 
			// using the Philatelist API.
			foreach(FileInfo fi in fiArray)
			{
				if (Upload(prePend, fi.FullName))
				{
					// we've been successful uploading a file.  Delete it.
					DeleteFile(fi.FullName);
				}
				else
				{
					// don't continue.
					return false;
				}
			}

			// we've uploaded everything success fully.
			return true;
		}

    	/// <summary>
    	/// Returns false without uploading when MetricsGUID is empty. The archive name is the
    	/// current time as yyMMdd_HHmm_, then the GUID with hyphens turned into underscores, then
    	/// .zip. A given prefix goes in front with an underscore, giving for example VM_, six date
    	/// digits, an underscore, four time digits, an underscore, the GUID and .zip. The archive
    	/// is written next to the source file and deleted in finally whatever the outcome; the
    	/// caller deletes the source.
    	/// </summary>
    	private bool Upload(string prependName, string fileName)
        {
			string metricsZipFilePath = string.Empty;

		    try
            {
				if(string.IsNullOrEmpty(MetricsGUID))
				{
					return false;
				}

				string uploadFileName = _currentDateTime.ToString("yyMMdd_HHmm_", MetricsUtility.USCulture) + MetricsGUID.Replace("-", "_") + ".zip";

				if (!string.IsNullOrEmpty(prependName))
				{
					uploadFileName = prependName + "_" + uploadFileName;
				}

				string serverFolder = Path.GetDirectoryName(fileName);
                metricsZipFilePath = Path.Combine(serverFolder, uploadFileName);

				// Compress the file so it is smaller.
				if(!CompressData(fileName, metricsZipFilePath))
				{
                    return false;
				}

                PhilatelistWrapper.Initialize("PELVOVAN Care");

				// The server is the setting UploadUrl of section "Metrics" in Configuration.xml beside the program.
				string uploadUrl = new ConfigManager().GetConfig("Metrics", "UploadUrl", "https://metrics-upload.example:443/perl/vcupload.pl");
				int retval = PhilatelistWrapper.MiteVelIntelUpload("PELVOVAN Care", metricsZipFilePath, uploadUrl, "PELVOVAN Care 6.0", "METRICS_USER_PLACEHOLDER", PasswordManager.GetNetworkPassword());

				// Any non-zero return from the wrapper counts as a failed upload.
				if(retval != 0)
				{
					return false;
				}
            }
			catch
			{
				return false;
			}
			finally
			{
				DeleteFile(metricsZipFilePath);
			}

            return true;
        }

		/// <summary>
		/// Deletes any leftover archive first. There is no failure return, so read or write errors
		/// surface as exceptions, which Upload catches.
		/// </summary>
		private static bool CompressData(string file, string outputFile)
		{
			DeleteFile(outputFile);

			string rawData = File.ReadAllText(file);
			byte[] postData = ZipStringToArray(rawData);

			// Open the output file and write the data into it.
			File.WriteAllBytes(outputFile, postData);

			return true;
		}


		/// <summary>
		/// Each char is widened to a four-byte Int32 in the machine's byte order before
		/// compression, so the buffer is exactly four times the char count. On a little-endian
		/// machine 'A' becomes 41 00 00 00.
		/// </summary>
		private static byte[] ZipStringToArray(string value)
		{
			byte[] data = new byte[value.Length * 4];

			int i = 0;

			foreach (char c in value.ToCharArray())
			{
				byte[] charBytes = BitConverter.GetBytes(Convert.ToInt32(c));
				data[i++] = charBytes[0];
				data[i++] = charBytes[1];
				data[i++] = charBytes[2];
				data[i++] = charBytes[3];
			}
			using (MemoryStream ms = new MemoryStream())
			{
				// leaveOpen keeps ms usable after the gzip stream is disposed. Disposing it first
				// flushes the final compressed block and footer into ms, so ToArray must come
				// after this using.
				using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress, true))
				{
					zipStream.Write(data, 0, data.Length);
				}
				return ms.ToArray();
			}
		}

        /// <summary>
        /// The checks run left to right and stop at the first failure. The region, max-period and
        /// old-file checks delete reports or set a cache as they go, so reordering them changes
        /// when those deletions happen.
        /// </summary>
        private bool MetricsCollectionAllowed()
        {
			return MetricsEnabled() &&
				MetricsBase.RetryTimeLimitPassed(_currentDateTime) &&
				!MetricsBase.CachedServerDisabledUpload(_currentDateTime) &&
				UploadEnabledForRegion() &&
				!ExceededMaxUploadPeriod() &&
				!IsOldMetricsFile();
        }

		private bool MetricsEnabled()
		{
			return PhilatelistWrapper.IsEnabled();
		}

		private bool IsOldMetricsFile()
		{
			bool oldIntelFile = false;

			// Once more than six months have passed since the last upload, the pending reports are
			// deleted and this upload is blocked.
			if (GetLastUploadDate().AddMonths(6) < _currentDateTime)
			{
				DeleteIntelReports();
				oldIntelFile = true;
			}

			return oldIntelFile;
		}

		private bool ExceededMaxUploadPeriod()
		{
			bool exceededMaxUploadPeriod = MetricsBase.ExceededMaxUploadPeriod(_currentDateTime);

			if (exceededMaxUploadPeriod)
			{
				DeleteIntelReports();
			}

			return exceededMaxUploadPeriod;
		}

		/// <summary>
		/// A status of disable, in any letter case, deletes the reports and caches the disabled
		/// state under the formatted date. An exception also returns false, but without deleting or
		/// caching. Other values, including false, pass here and are handled in UploadIntelMetrics.
		/// </summary>
		private bool UploadEnabledForRegion()
		{
			try
			{
				_metricsServerStatus = MetricsBase.GetMetricsServerStatus();

				if (_metricsServerStatus.Equals("disable", StringComparison.OrdinalIgnoreCase))
				{
					DeleteIntelReports();
					MetricsBase.SetServerDisabledUploadCache(_formattedDateTime);
					return false;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}
    }
}

/*
 * Posts an encrypted report to a collection endpoint over plain HTTP and says whether a reply was
 * read. The request body is a fresh random IV followed by the report encrypted under the given
 * key. The short overload supplies a fixed user agent and a protocol-version header. Errors while
 * sending or reading, or any status other than OK, return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace MetricsLogging {
	internal static class CollectionServer {
		public static bool SendReport(string domain, string report, string encryptionKey, out string reply) {
			return (CollectionServer.SendReport(domain, report, encryptionKey, out reply, "PELVOVAN Improvement", new Dictionary<string, string>() {
				{
					"X-Protocol-Version", "1.0"
				}
			}));
		}

		public static bool SendReport(string domain, string report, string encryptionKey, out string reply, string userAgent, Dictionary<string, string> extraHeaders) {
			// An out parameter must be set before any early return, so reply stays null on every
			// false result.
			reply = null;

			string requestUriString = "http://" + domain + "/CollectionServer/Incoming";
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
			// Encrypt string
			string data = report;
			byte[] iv = Encryption.GetRandomIv();
			byte[] encoded = Encryption.Encrypt(data, encryptionKey, iv);
			// Prepare HTTP transfer
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/octet-stream";
			// This must equal the two writes below, IV first and then ciphertext, or the upload
			// fails.
			httpWebRequest.ContentLength = iv.Length + encoded.Length;
			httpWebRequest.ProtocolVersion = HttpVersion.Version11;
			httpWebRequest.UserAgent = userAgent;
			foreach (string name in extraHeaders.Keys) {
				httpWebRequest.Headers.Add(name, extraHeaders[name]);
			}

			// Transfer stuttff
			try {
				using (Stream dest = httpWebRequest.GetRequestStream()) {
					dest.Write(iv, 0, iv.Length);
					dest.Write(encoded, 0, encoded.Length);
				}
			} catch {
				return false;
			}
			HttpWebResponse webResp;
			try {
				webResp = (HttpWebResponse)httpWebRequest.GetResponse();
			} catch {
				return false;
			}
			// Only 200 counts as success, so other 2xx codes such as 204 still return false.
			if (webResp.StatusCode != HttpStatusCode.OK) {
				return false;
			}
			// Get the reply
			try {
				using (Stream src = webResp.GetResponseStream()) {
					using (StreamReader srcReader = new StreamReader(src)) {
						reply = srcReader.ReadToEnd();
					}
				}
			} catch {
				return false;
			}
			return true;
		}
	}
}

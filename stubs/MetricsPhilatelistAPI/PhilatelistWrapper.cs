// Stand-in for the usage-telemetry SDK's wrapper (PhilatelistWrapper) with the members the metrics
// plug-in (MetricsPhilatelistBL) calls. Entries go to the local store (TelemetryStore: one file per application and
// day among the reports to upload, kept only with the user's consent). MiteVelIntelUpload sends a
// file as the metrics server takes it: an HTTP POST of multipart/form-data, field "fname" with the
// file's name, as application/x-zip-compressed; success is a reply whose RESPONSE element has
// STATUSCODE="1". It returns 0 on success.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace MetricsPhilatelistAPI
{
    public static class PhilatelistWrapper
    {
        /// <summary>How a statistic's values are added up.</summary>
        public enum AggregationType
        {
            None,
            Count,
            MinMax,
            Unknown
        }

        /// <summary>Starts the SDK for the application; fails unless the user agreed to take part.</summary>
        public static void Initialize(string applicationId)
        {
            if (!TelemetryStore.OptedIn())
            {
                throw new InvalidOperationException("The user does not take part in the improvement program.");
            }
        }

        public static bool IsEnabled()
        {
            return TelemetryStore.OptedIn();
        }

        /// <summary>An event named by one key.</summary>
        public static void SubmitEventAsync(string applicationId, string key)
        {
            TelemetryStore.Add(applicationId, "Event", key);
        }

        /// <summary>An event named by several keys.</summary>
        public static void SubmitEventMAIAsync(string applicationId, int keyCount, string[] keys, int resolutionSeconds)
        {
            TelemetryStore.Add(applicationId, "Event", Keys(keyCount, keys));
        }

        /// <summary>A value over a time span (ticks), to be added up as aggregationType says.</summary>
        public static void SubmitStatAsync(string applicationId, int keyCount, string[] keys, uint aggregationType, int resolutionSeconds,
            long startTicks, long endTicks, double value)
        {
            TelemetryStore.Add(applicationId, "Stat", new object[] { (AggregationType)aggregationType, new DateTime(startTicks).ToString("s"),
                new DateTime(endTicks).ToString("s"), value }.Concat(Keys(keyCount, keys)).ToArray());
        }

        /// <summary>Entries are written as they come, so nothing is left to send at the end.</summary>
        public static void Finalize(string applicationId, int timeoutMs)
        {
        }

        public static int MiteVelIntelUpload(string applicationId, string fileName, string url, string userAgent, string user, string password)
        {
            try
            {
                string boundary = "+++++" + DateTime.Now.Ticks.ToString("x");
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.UserAgent = userAgent;
                request.Credentials = new NetworkCredential(user, password);
                request.ContentType = "multipart/form-data; boundary=" + boundary;

                byte[] head = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"fname\"; filename=\""
                    + Path.GetFileName(fileName) + "\"\r\nContent-Type: application/x-zip-compressed\r\n\r\n");
                byte[] body = File.ReadAllBytes(fileName);
                byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                request.ContentLength = head.Length + body.Length + tail.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                    stream.Write(tail, 0, tail.Length);
                }

                var reply = new XmlDocument();
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    reply.Load(stream);
                }
                var status = reply.SelectSingleNode("//RESPONSE/@STATUSCODE");
                return status != null && status.Value == "1" ? 0 : 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static string[] Keys(int keyCount, string[] keys)
        {
            string[] taken = new string[Math.Min(keyCount, keys.Length)];
            Array.Copy(keys, taken, taken.Length);
            return taken;
        }
    }
}

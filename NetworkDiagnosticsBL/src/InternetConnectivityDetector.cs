/*
 * Decides whether the internet is reachable by resolving a list of probe hosts and sending an HTTP
 * request to each one. Either a response or an HTTP 407 proxy-authentication error counts as
 * connected. The whole probe runs under a 30-second limit.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace NetworkDiagnosticsBL
{
    internal class InternetConnectivityDetector : IConnectivityDetector
    {
        public bool IsConnected()
        {
            bool status;
            TimeSpan timeout = TimeSpan.FromSeconds(30);// maximum 30 seconds for timeout
            // If the probe has not finished within the limit, the method reports false instead of
            // returning whatever status holds.
            if(!new WaitTimeout<bool>().Wait((WaitTimeout<bool>.MethodHandler)IsConnectedToInternetTest, timeout, out status))
                return false;

            return status;
        }

        private bool IsConnectedToInternetTest()
        {
            bool existAddress = false;
            bool isProxy = false;

            const string GOOGLE_ADDRESS = "www.google.com";
            const string YAHOO_ADDRESS  = "www.yahoo.com";
            const string BING_ADDRESS   = "www.bing.com";
            // The host list comes from NDSettings.ProbeHosts, which is given three default host
            // names.
            string[] hostList = NDSettings.ProbeHosts(GOOGLE_ADDRESS, YAHOO_ADDRESS, BING_ADDRESS);

            HttpWebRequest httpReqwest = null;
            HttpWebResponse httpResponse = null;

            foreach (var host in hostList)
            {
                // アドレス存在検索
                try
                {
                    var entry = Dns.GetHostEntry(host);
                    existAddress = true;
                }
                catch (SocketException e)
                {
                    // アドレスなし、ネットワーク切れてる
                    if (WSAHOST_NOT_FOUND == e.ErrorCode ||
                        WSANO_DATA == e.ErrorCode)
                    {
                        existAddress = true;
                    }
                }
                if (!existAddress)
                    continue;

                try
                {
                    // HttpRequest生成
                    httpReqwest = (HttpWebRequest)HttpWebRequest.Create("http://" + host);
                    // httpRequest設定
                    httpReqwest.Credentials = CredentialCache.DefaultCredentials;
                    // Timeout is in milliseconds, so each host gets 10 seconds. Several slow hosts
                    // can therefore use up the outer 30-second limit.
                    httpReqwest.Timeout = 1000 * 10;
                    // httpの送信
                    httpResponse = (HttpWebResponse)httpReqwest.GetResponse();

                    // このままレスポンスが帰ってきたらインターネットつながってる判定
                    isProxy = true;
                    break;
                }
                catch (Exception e)
                {
                    var webException = e as WebException;
                    // The error response is closed so its connection is not held open while the
                    // next host is tried.
                    if (webException != null && webException.Response != null)
                        webException.Response.Close();
                    // 応答エラーだけど、ネットワークは切断されてない
                    if (e.Message.Contains("407"))
                    {
                        isProxy = true;
                        break;
                    }
                }
                finally
                {
                    if(httpResponse != null)
                        httpResponse.Close();
                    // This is reset so the next host needs its own successful lookup before it is
                    // requested.
                    existAddress = false;
                }
            }

            return isProxy;
        }

        private static int WSANO_DATA = 11004;
        private static int WSAHOST_NOT_FOUND = 11001;
    }
}

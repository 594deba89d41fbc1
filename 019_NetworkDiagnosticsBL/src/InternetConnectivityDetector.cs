/*
 * Tests internet access by resolving and then fetching a short list of well-known hosts, with the
 * whole test bounded by a 30-second wait. For each host, a DNS lookup that succeeds, or fails only
 * with host-not-found or no-data, allows an HTTP GET. A response, or an error whose message
 * contains 407, counts as connected and stops the loop. Any other outcome moves on to the next
 * host.
 */
using System;
using System.Linq;
using System.Net;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The Internet Connnectivity Detector
    /// </summary>
    class InternetConnectivityDetector : IConnectivityDetector
    {
        /// <summary>
        /// Socket error codes that are treated the same as a successful lookup.
        /// </summary>
        static int WSANO_DATA = 11004;
        static int WSAHOST_NOT_FOUND = 11001;

        /// <summary>
        /// Check whether the internet is connectted
        /// </summary>
        /// <returns>Internet connect result</returns>
        public bool IsConnected()
        {
            bool bRtnVal = false;
            TimeSpan timeout = TimeSpan.FromSeconds(30);


            // When Wait returns false, false is reported whatever bRtnVal holds.
            if (new WaitTimeout<bool>().Wait(IsConnectedToInternetTest, timeout, out bRtnVal))
            {
                return bRtnVal;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// A simple test to check if the local computer is on the Internet.
        /// </summary>
        private bool IsConnectedToInternetTest()
        {
            bool bRtnVal = false;
            bool bCheckResult = false;
            string[] hostList = new string[] { "www.google.com", "www.yahoo.com", "www.bing.com" };

            HttpWebRequest myReq = null;
            HttpWebResponse response = null;

            foreach (string host in hostList)
            {

                try
                {
                    IPHostEntry IPHost = Dns.GetHostEntry(host);
                    bRtnVal = true;

                }
                catch (System.Net.Sockets.SocketException SockEx)
                {
                    // Any other socket error leaves bRtnVal false, so no HTTP request is made for
                    // that host.
                    if ((WSAHOST_NOT_FOUND == SockEx.ErrorCode) || (WSANO_DATA == SockEx.ErrorCode))
                    {
                        bRtnVal = true;
                    }
                }


                if (bRtnVal)
                {
                    try
                    {
                        myReq = (HttpWebRequest)WebRequest.Create("http://" + host);
                        myReq.Credentials = CredentialCache.DefaultCredentials;
                        // Three requests at up to 10 seconds each can use up the whole 30-second
                        // outer limit.
                        myReq.Timeout = 10000;

                        response = (HttpWebResponse)myReq.GetResponse();

                        bCheckResult = true;
                        break;

                    }
                    catch (Exception ex)
                    {
                        WebException webEx = ex as WebException;
                        if (webEx != null && webEx.Response != null)
                        {
                            webEx.Response.Close();
                        }

                        // A message containing 407 is taken as reaching the internet through a
                        // proxy that asks for authentication.
                        if (ex.Message.Contains("407"))
                        {
                            bCheckResult = true;
                            break;
                        }
                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Close();
                        }

                        // Resetting the flag here makes the next host go through its own DNS
                        // check.
                        bRtnVal = false;
                    }
                }
            }

            return bCheckResult;
        }

    }
}

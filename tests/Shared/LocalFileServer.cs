/*
 * Runs a minimal HTTP server for tests. The constructor finds a free loopback port by briefly
 * binding a TcpListener to port 0, starts an HttpListener on that URL and hands requests to a
 * background loop. The loop answers each request from the Served dictionary by the URL's absolute
 * path, with 404 for any other path, until Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TestShared
{
    /// <summary>Serves the bytes of <see cref="Served"/> by path on a free port of 127.0.0.1; other paths are 404.</summary>
    public sealed class LocalFileServer : IDisposable
    {
        public readonly string Url;
        /// <summary>
        /// Keys include the leading slash: a request for Url + "a.bin" looks up "/a.bin". The test
        /// fills this dictionary while the loop reads it.
        /// </summary>
        public readonly Dictionary<string, byte[]> Served = new Dictionary<string, byte[]>();
        private readonly HttpListener _server = new HttpListener();

        public LocalFileServer()
        {
            // Port 0 lets the system pick a free port. The probe is stopped so that HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _server.Prefixes.Add(Url);
            _server.Start();
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (_server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. It throws once Dispose closes the
                    // listener, which ends the loop.
                    context = _server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                if (Served.TryGetValue(context.Request.Url.AbsolutePath, out body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Close sends the response; a 404 goes out with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _server.Close();
        }
    }
}

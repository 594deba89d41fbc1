// Stand-in for the UPnP device finder of Windows (upnp.dll, type library UPNPLib), with the members
// NetworkDiagnosticsBL calls. It searches as the real finder does: an SSDP M-SEARCH for the device
// type, then each answering device's description document (LOCATION) read over HTTP. Where the
// search is sent comes from the setting UPNP_SSDP_ADDRESS (an environment variable, host:port): the
// SSDP group 239.255.255.250:1900 on a real network, a responder on 127.0.0.1 here. Without the
// setting nothing is searched and no device is found.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UPNPLib
{
    public interface IUPnPDevice
    {
        string PresentationURL { get; }
        string ManufacturerName { get; }
        string ManufacturerURL { get; }
    }

    public class UPnPDevice : IUPnPDevice
    {
        public string PresentationURL { get; internal set; }
        public string ManufacturerName { get; internal set; }
        public string ManufacturerURL { get; internal set; }
    }

    public interface IUPnPDevices : IEnumerable
    {
    }

    public interface IUPnPDeviceFinderCallback
    {
        void DeviceAdded(int lFindData, UPnPDevice pDevice);
        void DeviceRemoved(int lFindData, string bstrUDN);
        void SearchComplete(int lFindData);
    }

    public interface IUPnPDeviceFinder
    {
        IUPnPDevices FindByType(string bstrTypeURI, uint dwFlags);
        int CreateAsyncFind(string bstrTypeURI, uint dwFlags, object punkDeviceFinderCallback);
        void StartAsyncFind(int lFindData);
        void CancelAsyncFind(int lFindData);
    }

    public class UPnPDeviceFinder : IUPnPDeviceFinder
    {
        /// <summary>How long answers to one M-SEARCH are awaited (its MX is one second less).</summary>
        private static readonly TimeSpan SearchTime = TimeSpan.FromSeconds(3);

        private class AsyncFind
        {
            public string TypeUri;
            public IUPnPDeviceFinderCallback CallBack;
            public volatile bool Cancelled;
        }

        private readonly Dictionary<int, AsyncFind> _finds = new Dictionary<int, AsyncFind>();
        private int _lastFind;

        public IUPnPDevices FindByType(string bstrTypeURI, uint dwFlags)
        {
            var devices = new Devices();
            Search(bstrTypeURI, devices.Add, () => false);
            return devices;
        }

        public int CreateAsyncFind(string bstrTypeURI, uint dwFlags, object punkDeviceFinderCallback)
        {
            lock (_finds)
            {
                _finds[++_lastFind] = new AsyncFind { TypeUri = bstrTypeURI, CallBack = (IUPnPDeviceFinderCallback)punkDeviceFinderCallback };
                return _lastFind;
            }
        }

        public void StartAsyncFind(int lFindData)
        {
            AsyncFind find;
            lock (_finds)
            {
                find = _finds[lFindData];
            }
            // This stub searches once, stops after SearchComplete and never calls DeviceRemoved.
            // The Windows finder goes on reporting devices that come and go after SearchComplete
            // until CancelAsyncFind.
            new Thread(() =>
            {
                Search(find.TypeUri, device => find.CallBack.DeviceAdded(lFindData, device), () => find.Cancelled);
                if (!find.Cancelled)
                {
                    find.CallBack.SearchComplete(lFindData);
                }
            }) { IsBackground = true }.Start();
        }

        public void CancelAsyncFind(int lFindData)
        {
            lock (_finds)
            {
                AsyncFind find;
                if (_finds.TryGetValue(lFindData, out find))
                {
                    find.Cancelled = true;
                    _finds.Remove(lFindData);
                }
            }
        }

        private static IPEndPoint SearchEndPoint()
        {
            string setting = Environment.GetEnvironmentVariable("UPNP_SSDP_ADDRESS");
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }
            int colon = setting.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(setting.Substring(0, colon)), int.Parse(setting.Substring(colon + 1)));
        }

        /// <summary>
        /// Sends one M-SEARCH for typeUri and hands on each device of that type found in the
        /// descriptions of the devices that answer, until the search time is over or cancelled.
        /// </summary>
        private static void Search(string typeUri, Action<UPnPDevice> found, Func<bool> cancelled)
        {
            IPEndPoint target = SearchEndPoint();
            if (target == null)
            {
                return;
            }
            var locations = new HashSet<string>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                byte[] request = Encoding.ASCII.GetBytes(string.Format(
                    "M-SEARCH * HTTP/1.1\r\nHOST: {0}\r\nMAN: \"ssdp:discover\"\r\nMX: {1}\r\nST: {2}\r\n\r\n",
                    target, (int)SearchTime.TotalSeconds - 1, typeUri));
                udp.Send(request, request.Length, target);
                DateTime end = DateTime.UtcNow + SearchTime;
                while (!cancelled() && DateTime.UtcNow < end)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                    IPEndPoint from = null;
                    byte[] answer;
                    try
                    {
                        answer = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    string location = Header(Encoding.ASCII.GetString(answer), "LOCATION");
                    if (location != null && locations.Add(location))
                    {
                        foreach (UPnPDevice device in Describe(location, typeUri))
                        {
                            if (!cancelled())
                            {
                                found(device);
                            }
                        }
                    }
                }
            }
        }

        private static string Header(string message, string name)
        {
            foreach (string line in message.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// The devices of typeUri in the description at location (the root device or one embedded in
        /// it), their presentation URL made absolute against URLBase or the location.
        /// </summary>
        private static IEnumerable<UPnPDevice> Describe(string location, string typeUri)
        {
            XDocument description;
            try
            {
                using (var client = new WebClient())
                {
                    description = XDocument.Parse(client.DownloadString(location));
                }
            }
            catch (Exception)
            {
                return new UPnPDevice[0];
            }
            XNamespace ns = description.Root.Name.Namespace;
            string urlBase = (string)description.Root.Element(ns + "URLBase");
            Uri baseUri = new Uri(string.IsNullOrEmpty(urlBase) ? location : urlBase);
            return description.Descendants(ns + "device")
                .Where(d => (string)d.Element(ns + "deviceType") == typeUri)
                .Select(d => new UPnPDevice
                {
                    PresentationURL = Absolute(baseUri, (string)d.Element(ns + "presentationURL")),
                    ManufacturerName = (string)d.Element(ns + "manufacturer") ?? string.Empty,
                    ManufacturerURL = (string)d.Element(ns + "manufacturerURL") ?? string.Empty
                })
                .ToList();
        }

        private static string Absolute(Uri baseUri, string url)
        {
            return string.IsNullOrEmpty(url) ? string.Empty : new Uri(baseUri, url).ToString();
        }

        private class Devices : IUPnPDevices
        {
            private readonly List<IUPnPDevice> _devices = new List<IUPnPDevice>();

            public void Add(UPnPDevice device)
            {
                _devices.Add(device);
            }

            public IEnumerator GetEnumerator()
            {
                return _devices.GetEnumerator();
            }
        }
    }
}

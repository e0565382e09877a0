using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace QUADARIO.SystemTest.TestEngine
{
    /// <summary>
    /// Measures bandwidth and latency against the data-centre test servers. NetworkTestEngine.settings
    /// beside the program names one URL per link and region, as "LINK.REGION=URL". A server sends
    /// N bytes for GET URL + "download?size=N", takes the body of POST URL + "upload" and answers
    /// GET URL + "latency" at once. Every method returns -1 when the endpoint cannot be reached. The
    /// engine keeps no state between calls, so several threads may measure at once.
    /// </summary>
    public class NetworkTestEngine
    {
        private const string SettingsFileName = "NetworkTestEngine.settings";
        private const int LatencyProbes = 4;
        private const int TimeoutMilliseconds = 30000;

        private static readonly NetworkTestEngine _instance =
            new NetworkTestEngine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFileName));

        private readonly Dictionary<string, string> _endpoints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static NetworkTestEngine Instance { get { return _instance; } }

        private NetworkTestEngine(string settingsPath)
        {
            if (!File.Exists(settingsPath))
            {
                Logger.Warning("NetworkTestEngine: no settings file at " + settingsPath);
                return;
            }
            foreach (var line in File.ReadAllLines(settingsPath))
            {
                var text = line.Trim();
                var split = text.IndexOf('=');
                if (text.StartsWith("#") || split < 0)
                    continue;
                _endpoints[text.Substring(0, split).Trim()] = text.Substring(split + 1).Trim();
            }
        }

        /// <summary>
        /// Downloads size bytes and returns the rate in kbit/s, or the round-trip time in ms when
        /// latency is set.
        /// </summary>
        public int TestBandwidthForDownloading(string link, string size, bool latency, string region)
        {
            return Measure(link, region, size, latency, false);
        }

        /// <summary>
        /// Uploads size bytes and returns the rate in kbit/s, or the round-trip time in ms when
        /// latency is set.
        /// </summary>
        public int TestBandwidthForUploading(string link, string size, bool latency, string region)
        {
            return Measure(link, region, size, latency, true);
        }

        /// <summary>
        /// Returns the average round-trip time in ms of a few probes when latency is set.
        /// </summary>
        public int TestLatency(string link, string size, bool latency, string region)
        {
            return Measure(link, region, size, latency, false);
        }

        private int Measure(string link, string region, string size, bool latency, bool upload)
        {
            string url;
            if (!_endpoints.TryGetValue(link + "." + region, out url))
            {
                Logger.Warning("NetworkTestEngine: no endpoint for " + link + "." + region);
                return -1;
            }
            try
            {
                var bytes = long.Parse(size);
                var watch = Stopwatch.StartNew();
                if (latency)
                {
                    for (var i = 0; i < LatencyProbes; i++)
                        Send(url + "latency", "GET", 0);
                    return (int)(watch.ElapsedMilliseconds / LatencyProbes);
                }
                var received = upload ? Send(url + "upload", "POST", bytes) : Send(url + "download?size=" + bytes, "GET", 0);
                if (!upload && received != bytes)
                    throw new IOException(string.Format("received {0} of {1} bytes", received, bytes));
                return (int)Math.Min(int.MaxValue, bytes * 8 / Math.Max(watch.Elapsed.TotalMilliseconds, 0.001));
            }
            catch (Exception ex)
            {
                Logger.Warning("NetworkTestEngine: " + url + " failed: " + ex.Message);
                return -1;
            }
        }

        // Sends the request with uploadBytes zero bytes as its body and returns the length of the
        // response body.
        private static long Send(string url, string method, long uploadBytes)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            var buffer = new byte[64 * 1024];
            if (method == "POST")
            {
                request.ContentLength = uploadBytes;
                request.AllowWriteStreamBuffering = false;
                using (var body = request.GetRequestStream())
                {
                    for (var left = uploadBytes; left > 0; left -= buffer.Length)
                        body.Write(buffer, 0, (int)Math.Min(buffer.Length, left));
                }
            }
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                long total = 0;
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    total += read;
                return total;
            }
        }
    }
}

/*
 * Static network helpers used by DalrinixNetworkTest: a DNS lookup, an HTTP GET that reports the
 * status and scrapes an IPv4-shaped address from the body, and a timed TCP connect. Each wraps its
 * work in a catch that turns exceptions into an empty, null or false result.
 */
using System.Net;
using System;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;

namespace QUADARIO.SystemTest.DALRINIX.Util
{
    internal class NetworkUtil
    {
        /// <summary>
        /// Matches four dot-separated groups of one to three digits with no range check, so parts
        /// above 255 also match; the word boundaries stop a match from starting in the middle of a
        /// number.
        /// </summary>
        private static readonly Regex IpAddressRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
        public static IPAddress[] GetIpFromHostName(string hostname)
        {
            try
            {
                var entry = Dns.GetHostEntry(hostname);
                return entry.AddressList;
            }
            catch (Exception)
            {                    
                return new IPAddress[0];
            }
        }

        /// <summary>
        /// Returns the status only when a response arrived without an exception. GetResponse throws
        /// WebException for error statuses, so those yield null with the exception in webException;
        /// other exceptions yield null with webException also null.
        /// </summary>
        public static HttpStatusCode? CheckAccessHttpResource(string uri, out WebException webException, out string clientPublicIp, string proxyIpAddress = null, int? proxyPort = default(int?))
        {

            HttpStatusCode? statusCode = null;
            webException = null;
            clientPublicIp = string.Empty;
            try
            {
                var request = WebRequest.Create(uri) as HttpWebRequest;
                if (null == request)
                {
                    return null;
                }
                // A proxy is set only when both the address and the port are given; otherwise the
                // request keeps its default proxy setting.
                if (proxyIpAddress != null && proxyPort != null)
                {
                    request.Proxy = new WebProxy(proxyIpAddress, (int)proxyPort);
                }
                request.Method = "GET";   
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // Redirects are returned rather than followed, so the status reflects this
                // endpoint itself.
                request.AllowAutoRedirect = false;
                request.Headers.Add("Accept-Encoding", "gzip,deflate");

                // Both timeouts are fixed at 5 seconds here, independent of any configured entry
                // timeout.
                request.Timeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
                request.ReadWriteTimeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;

                var response = request.GetResponse() as HttpWebResponse;
                using (response)
                {
                    if (response == null)
                    {
                        return null;
                    }
                    var responseStream = response.GetResponseStream();
                    if (responseStream != null)
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            // The whole body is read, and the first IPv4-shaped text in it is
                            // reported as the client's public address; a body without one gives an
                            // empty string.
                            var clientReplyHttpResponse = reader.ReadToEnd();
                            clientPublicIp = GetReturnIpAddress(clientReplyHttpResponse);
                        }
                    }

                    statusCode = response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                webException = ex;
            }
            catch (Exception)
            {
            }
            return statusCode;
        }

        private static string GetReturnIpAddress(string httpResponse)
        {
            var match = IpAddressRegex.Match(httpResponse);
            if (!match.Success)
            {
                return string.Empty;
            }
            return match.Value;
                            
            
        }

        /// <summary>
        /// Returns whether the connection completed within the timeout. A slow connect counts as a
        /// failure, but the attempt itself is not cancelled. The client is closed once the attempt
        /// has ended.
        /// </summary>
        public static bool CheckTcpConnection(string hostname, int port = 443, int timeoutSeconds = 5)
        {
            TcpClient client = null;
            IAsyncResult result = null;
            try
            {
                client = new TcpClient();
                // The return value of WaitOne is not used; Connected is read instead, and it is
                // true only if the connect finished before the wait ended.
                result = client.BeginConnect(hostname, port, null, null);
                result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeoutSeconds));
                return client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // EndConnect is called on a background task so the pending connect is completed
                // without blocking the caller. Its outcome is ignored, and the client is closed.
                Task.Factory.StartNew(() =>
                {
                    // The lambda sees the variables' final values: if the TcpClient constructor or
                    // BeginConnect threw, result is null and there is nothing to end, so the
                    // client is only closed.
                    if (client == null || result == null)
                    {
                        if (client != null)
                        {
                            client.Close();
                        }
                        return;
                    }
                    try
                    {
                        client.EndConnect(result);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    client.Close();
                });

            }
        }
    }
}

/*
 * Wraps one connectivity entry as a network check. The constructor derives the host, path,
 * expected addresses and connection type, and builds an https URI from the host plus Url. Callers
 * can resolve the host once through ResolvedIpAddress, classify that address against the expected
 * lists, or probe the endpoint with an HTTPS GET or a TCP connect through NetworkUtil.
 */
using System.Net;
using System.Collections.Generic;
using System.Linq;
using QUADARIO.SystemTest.Core.Dalrinix;

namespace QUADARIO.SystemTest.DALRINIX.Util
{
    public class DalrinixNetworkTest
    {
        private string _resolvedIpAddress;
        private readonly System.Uri _resourceUri;

        /// <summary>
        /// Only 2xx codes count as success. NetworkUtil does not follow redirects, and redirect
        /// codes are not listed here, so a redirect counts as a failure.
        /// </summary>
        private static readonly HttpStatusCode[] DefaultSuccessStatusCode = new HttpStatusCode[]
        {
            HttpStatusCode.OK,
            HttpStatusCode.Created,
            HttpStatusCode.Accepted,
            HttpStatusCode.NonAuthoritativeInformation,
            HttpStatusCode.NoContent,
            HttpStatusCode.ResetContent,
            HttpStatusCode.PartialContent
        };

        public HttpStatusCode[] SuccessCodes { get; private set; }

        public string HostName { get; private set; }

        public string RelativeUri { get; private set; }

        public List<string> ExpectedInternetIpAddress { get; private set; }

        public List<string> ExpectedPrivateNetworkIpAddress { get; private set; }

        public CheckConnectionType ConnectionType { get; private set; }

        private DalrinixConnectivityItem ConnectivityItem { get; set; }

        /// <summary>
        /// Resolved on the first read and then cached, including the n/a text when DNS returns no
        /// address, so later reads do not query DNS again.
        /// </summary>
        public string ResolvedIpAddress
        {
            get
            {
                if (_resolvedIpAddress == null)
                {
                    var ipAddress = GetIpAddress();
                    _resolvedIpAddress = ipAddress == null ? "n/a" : ipAddress.ToString();
                }
                return _resolvedIpAddress;
            }
        }

        public DalrinixNetworkTest(DalrinixConnectivityItem connectivityItem)
        {
            ConnectivityItem = connectivityItem;
            SuccessCodes = DefaultSuccessStatusCode;
            if (connectivityItem != null)
            {
                HostName = connectivityItem.Fqdn ?? string.Empty;
                RelativeUri = connectivityItem.Url;
                ExpectedInternetIpAddress = connectivityItem.InternetIp ?? new List<string>(0);
                ExpectedPrivateNetworkIpAddress = connectivityItem.DeliveryDirectIp ?? new List<string>(0);
                // Matching is case-sensitive: only lowercase http or https selects Https, and any
                // other text, or null, selects Tcp.
                switch (connectivityItem.Protocol)
                {
                    case "http":
                    case "https":
                        ConnectionType = CheckConnectionType.Https;
                        break;
                    default:
                        ConnectionType = CheckConnectionType.Tcp; //default TCP connection type
                        break;
                }
            }

            // The host is always placed under https, even for Tcp entries, and Url is resolved
            // relative to that base.
            var uriString = "https://" + HostName;
            var uriHost = new System.Uri(uriString);
            _resourceUri = new System.Uri(uriHost, RelativeUri);
        }

        public IpAddressType CheckIpAddressType()
        {
            // The two lists are compared by reference, not by content; this includes the case
            // where both are null.
            if (ResolvedIpAddress == string.Empty || ExpectedInternetIpAddress == ExpectedPrivateNetworkIpAddress)
            {
                return IpAddressType.Unknown;
            }

            // An address that appears in both lists is reported as Internet, because that list is
            // checked first.
            if (ExpectedInternetIpAddress.Contains(ResolvedIpAddress)) return IpAddressType.Internet;
            return ExpectedPrivateNetworkIpAddress.Contains(ResolvedIpAddress)
                ? IpAddressType.DeliveryDirect
                : IpAddressType.Unknown;
        }

        public bool CheckHttpsAccess(out HttpStatusCode? statusCode, out WebException webException, out string clientPublicIpAddress, string proxyIp = null, int? proxyPort = default(int?))
        {
            var result = NetworkUtil.CheckAccessHttpResource(_resourceUri.ToString(), out webException, out clientPublicIpAddress, proxyIp, proxyPort);
            statusCode = result;
            // statusCode is null when no response status was read; NetworkUtil leaves it null for
            // error statuses that throw, and their details are in webException.
            return result.HasValue && SuccessCodes.Contains(result.Value);
        }

        public bool CheckTcpAccess()
        {
            // Always probes port 443 with the entry's timeout, whatever ConnectionType is.
            return NetworkUtil.CheckTcpConnection(HostName, 443, ConnectivityItem.TimeoutInSeconds);
        }

        private IPAddress GetIpAddress()
        {
            var ipAddressList = NetworkUtil.GetIpFromHostName(_resourceUri.DnsSafeHost);
            if (ipAddressList == null || ipAddressList.Length == 0)
            {
                return null;
            }
            return ipAddressList[0];
        }
    }
}

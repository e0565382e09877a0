/*
 * Describes a connectivity configuration read through data-contract serialization: a top-level
 * version, last-updated text and timeout wrap a list of items. Each item names a test, an FQDN,
 * two IP lists, a protocol, a URL and its own timeout. Each item also derives two read-only values
 * that carry no DataMember and so are not serialized. One says which networks the FQDN is
 * reachable on, judged from which IP lists have entries. The other is the FQDN with any leading
 * data-center label removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace QUADARIO.SystemTest.DALRINIX
{
    [DataContract]
    public class DalrinixConnectivityInfo
    {
        [DataMember(Name = "Version")]
        public int Version { get; set; }

        [DataMember(Name = "LastUpdated")]
        public string LastUpdated { get; set; }

        [DataMember(Name = "TimeoutSeconds")]
        public int TimeoutSeconds { get; set; }

        [DataMember(Name = "DalrinixConnectivity")]
        public List<DalrinixConnectivityItem> DalrinixConnectivity { get; set; }
    }

    [DataContract]
    public class DalrinixConnectivityItem
    {
        [DataMember(Name = "testId")]
        public string TestId { get; set; }

        [DataMember(Name = "fqdn")]
        public string Fqdn { get; set; }

        [DataMember(Name = "internetIP")]
        public List<string> InternetIp { get; set; }

        [DataMember(Name = "deliveryDirectIP")]
        public List<string> DeliveryDirectIp { get; set; }

        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "timeoutSeconds")]
        public int TimeoutInSeconds { get; set; }

        /// <summary>
        /// Null in either list gives Unknown, and so do two empty lists; otherwise both lists with
        /// entries give All, and a single non-empty list names its own network.
        /// </summary>
        public FqdnNetworkAvailability AvailableNetwork
        {
            get
            {
                if (InternetIp != null && DeliveryDirectIp != null)
                {
                    if (!InternetIp.Any() && !DeliveryDirectIp.Any())
                        return FqdnNetworkAvailability.Unknown;

                    if (InternetIp.Any() && DeliveryDirectIp.Any())
                        return FqdnNetworkAvailability.All;

                    if (InternetIp.Any())
                        return FqdnNetworkAvailability.Internet;

                    if (DeliveryDirectIp.Any())
                        return FqdnNetworkAvailability.DeliveryDirect;
                }
                return FqdnNetworkAvailability.Unknown;
            }
        }

        private static readonly string[] DataCenterNames = { "apac", "emea", "amers" };
        public string StrippedOutDataCenterFqdn
        {
            get
            {
                // A null Fqdn becomes an empty string, which matches no prefix and is returned
                // empty.
                var fqdn = Fqdn == null ? string.Empty : Fqdn.ToLower().Trim();
                var strippedFqdn = fqdn;
                // The prefix test does not need a dot after the label, so the name is cut up to
                // its first dot: "emea.svc.local" becomes "svc.local". With no dot, IndexOf gives
                // -1, idx is 0 and the whole name is returned.
                if (DataCenterNames.Any(fqdn.StartsWith))
                {
                    var idx = fqdn.IndexOf('.') + 1;
                    strippedFqdn = fqdn.Substring(idx);
                }
                return strippedFqdn;
            }
        }
    }
}

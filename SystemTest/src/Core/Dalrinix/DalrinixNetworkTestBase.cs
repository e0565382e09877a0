using System.Collections.Generic;

namespace QUADARIO.SystemTest.Core.Dalrinix
{
    public enum IpAddressType
    {
        Unknown,
        Internet,
        DeliveryDirect
    }

    /// <summary>
    /// Base of the DALRINIX host checks; each run leaves its findings in DalrinixNetworkTestResults.
    /// </summary>
    public class DalrinixNetworkTestBase : Test
    {
        public List<DalrinixNetworkTestResult> DalrinixNetworkTestResults { get; protected set; }
    }

    public class DalrinixNetworkTestResult
    {
        public string ClientPublicIpAddress { get; set; }
        public IpAddressType IpAddressType { get; set; }
        public string ResolvedIpAddress { get; set; }
        public bool IsAccessible { get; set; }

        /// <summary>
        /// The text shown as the test's description.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Host accessible: {0}; server IP: {1} ({2}); client public IP: {3}",
                IsAccessible, ResolvedIpAddress, IpAddressType, ClientPublicIpAddress);
        }
    }
}

namespace QUADARIO.SystemTest
{
    /// <summary>
    /// Settings the host program sets before it builds the tests: the home data centre (a region
    /// code such as "EMEA") and the proxy the DALRINIX network checks go through.
    /// </summary>
    public class SystemTestProxy
    {
        private static readonly SystemTestProxy _instance = new SystemTestProxy();

        public static SystemTestProxy Instance { get { return _instance; } }

        public string DataCenter { get; set; }

        public string DalrinixNetworkProxyIp { get; set; }

        public int? DalrinixNetworkProxyPort { get; set; }
    }
}

/*
 * Collects the DNS server addresses of the network adapters whose status is Up. It reports them as
 * an informational result, or as a warning when there are none. GetValue fills the address array
 * and RawValue, and ProcessValue reads that array, so GetValue must run first.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace QUADARIO.SystemTest.DALRINIX.Tests.NetworkConnection
{
    /// <summary>
    /// Lists the DNS servers of the network adapters that are up; warns when there is none.
    /// </summary>
    public class DnsIpAddressesTest : Test
    {
        private string[] _dnsAddresses;

        public DnsIpAddressesTest()
        {
            this._title = "DNS Servers: ";
            this._groupId = TestGroups.DalrinixNetworkGeneralGroup.GroupId;
            this._testId = TestCaseIds.DnsIpAddresses;
            this._helpId = _testId;
            this._defaultDescription = null;
            this._defaultRecommendation = null;
            this._groupName = TestGroups.DalrinixNetworkGeneralGroup.TestGroupName;

            this.IsHelpAvailable = false;
        }

        protected override void GetValue()
        {
            _dnsAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up)
                .SelectMany(adapter => adapter.GetIPProperties().DnsAddresses)
                .Select(address => address.ToString())
                .Distinct()
                .ToArray();
            // An empty array gives an empty RawValue, which ProcessValue replaces with its fixed
            // text.
            RawValue = string.Join(", ", _dnsAddresses);
        }

        protected override void ProcessValue()
        {
            _resultID = "DnsIpAddresses";
            _status = _dnsAddresses.Length > 0 ? TestStatus.Inform : TestStatus.Warning;
            _description = _dnsAddresses.Length > 0 ? RawValue : "No DNS server is configured.";
        }
    }
}

/*
 * Builds DalrinixTest with all three flags set. It checks that the DisplayableList is filled with
 * the hardware, software, bandwidth, DNS and connection tests in a fixed order.
 */
using System.Linq;
using QUADARIO.SystemTest;
using QUADARIO.SystemTest.DALRINIX;
using QUADARIO.SystemTest.DALRINIX.Tests.TestGroups;
using Xunit;

namespace Tests.SystemTest
{
    public class DalrinixTestTests
    {
        [Fact]
        public void All_flags_build_the_tests_in_order_with_one_connection_test_per_item()
        {
            var list = new DisplayableList();
            // The constructed object is discarded; its effect is seen only through the list it was
            // given.
            new DalrinixTest(list, true, true, true);

            // Twenty-one fixed tests come first, so the connection tests start at index 21, one
            // per connectivity item. The group check below skips exactly that many entries, so
            // adding a fixed test shifts it.
            Assert.Equal(new[]
            {
                "DalrinixSupportedOperatingSystem", "WritePrivilege", "UserPreferredLanguage",
                "DalrinixCpuDescription", "DalrinixCpuType", "DalrinixPhysicalMemory", "DalrinixVideoAdapter",
                "DalrinixHardiskSpace", "DalrinixDisplayColorDepth", "DalrinixScreenResolution", "DalrinixScreenCount",
                "DalrinixIndividualScreenResolution", "DalrinixPcManufacturer", "DalrinixPcModel",
                "InternetBandwidthDownloadTest", "InternetBandwidthUploadTest", "InternetBandwidthLatencyTest",
                "PrivateBandwidthDownloadTest", "PrivateBandwidthUploadTest", "PrivateBandwidthLatencyTest",
                "DnsIpAddressesTest", "GenericDalrinixNetworkTest", "GenericDalrinixNetworkTest", "GenericDalrinixNetworkTest"
            }, list.Select(test => test.GetType().Name));
            // The shipped connectivity list has one host for both networks, one internet-only and
            // one Delivery Direct-only.
            Assert.Equal(new[]
            {
                DalrinixNetworkConnectionAllNetworkGroup.GroupId,
                DalrinixNetworkConnectionInternetOnlyGroup.GroupId,
                DalrinixNetworkConnectionDeliveryDirectGroup.GroupId
            }, list.Skip(21).Select(test => test.GroupId));
        }
    }
}

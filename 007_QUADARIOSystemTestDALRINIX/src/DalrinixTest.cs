/*
 * Assembles the DALRINIX system-test group. The constructor sets the group identity and then, flag
 * by flag, has each sub-group append its test cases to the shared DisplayableList. For network
 * connections it also reads a JSON connectivity configuration from an embedded resource. It sorts
 * those entries, splits them by the network they can be reached from, and hands each split to the
 * matching connection group. ReadInternalNetworkTestConfig fills in missing timeouts before the
 * entries are used.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using QUADARIO.SystemTest.DALRINIX.Properties;
using QUADARIO.SystemTest.Groups;
using QUADARIO.SystemTest.DALRINIX.Tests;
using QUADARIO.SystemTest.Messages;
using QUADARIO.SystemTest.DALRINIX.Tests.TestGroups;

namespace QUADARIO.SystemTest.DALRINIX
{
    /// <summary>
    /// Builds the DALRINIX group by asking each sub-group to add its own test cases to the shared list,
    /// in the order prerequisites, bandwidth, then network.
    /// </summary>
    public class DalrinixTest : Group
    {
        /// <summary>
        /// Used when the configuration's own TimeoutSeconds is 0, which is what an absent JSON
        /// value deserializes to.
        /// </summary>
        private const int DefaultConnectionTimeoutSeconds = 5;

        public DalrinixTest(DisplayableList list, bool testPrerequisites, bool testNetworkConnections, bool testBandwidth)
            : base(list)
        {
            _title = Messages.Messages.TESTMSG_DC_TITLE_GROUP_DALRINIX;
            // The sub-groups use this id as their parent id, so a change here must be made there
            // too.
            _groupId = "#group.DALRINIX";
            _groupName = "DALRINIX";

            if (testPrerequisites)
            {
                var softwareTestScript = new DalrinixPrerequisiteSoftwareTestGroup(list);
                softwareTestScript.AddTestCases();

                var hardwareTestScript = new DalrinixPrerequisiteHardwareTestGroup(list);
                hardwareTestScript.AddTestCases();
            }

            if (testBandwidth)
            {
                var testGroup = new DalrinixBandwidthTestGroup(list);
                testGroup.AddTestCases();
            }

            if (testNetworkConnections)
            {
                var networkGeneralGroup = new DalrinixNetworkGeneralGroup(list);
                networkGeneralGroup.AddTestCases();

                // This is null when the resource is empty or could not be read; in that case only
                // the general network tests are added.
                var dalrinixConnectivityInfo = ReadInternalNetworkTestConfig();
                if (dalrinixConnectivityInfo?.DalrinixConnectivity != null)
                {
                    // Sorting before grouping leaves each group's entries ordered by data-center
                    // FQDN and then by FQDN, because GroupBy keeps source order within a group.
                    var groupByAvailableNetworks = dalrinixConnectivityInfo.DalrinixConnectivity
                        .OrderBy(item => item.StrippedOutDataCenterFqdn)
                        .ThenBy(item => item.Fqdn)
                        .GroupBy(x => x.AvailableNetwork).ToArray();

                    // Keys match by exact value, so an entry marked Unknown or holding a combined
                    // value such as Internet | DeliveryDirect (3) falls into none of these groups
                    // and gets no connection test. Each lookup is null when no entry has that key.
                    var allNetworkGroup = groupByAvailableNetworks.FirstOrDefault(x => x.Key == FqdnNetworkAvailability.All);
                    var internetGroup = groupByAvailableNetworks.FirstOrDefault(x => x.Key == FqdnNetworkAvailability.Internet);
                    var deliveryDirectGroup = groupByAvailableNetworks.FirstOrDefault(x => x.Key == FqdnNetworkAvailability.DeliveryDirect);

                    if (allNetworkGroup != null)
                    {
                        var testGroup = new DalrinixNetworkConnectionAllNetworkGroup(list);
                        testGroup.AddTestCases(allNetworkGroup.ToArray());
                    }

                    if (internetGroup != null)
                    {
                        var testGroup = new DalrinixNetworkConnectionInternetOnlyGroup(list);
                        testGroup.AddTestCases(internetGroup.ToArray());
                    }

                    if (deliveryDirectGroup != null)
                    {
                        var testGroup = new DalrinixNetworkConnectionDeliveryDirectGroup(list);
                        testGroup.AddTestCases(deliveryDirectGroup.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes the resource text and fills in default timeouts per entry. Any exception is
        /// logged rather than thrown: the result is null if deserialization failed, or the
        /// deserialized object if a later step failed, possibly with some timeouts still 0.
        /// </summary>
        private static DalrinixConnectivityInfo ReadInternalNetworkTestConfig()
        {
            DalrinixConnectivityInfo dalrinixConnectivityInfo = null;
            try
            {
                var resourceString = Resources.DalrinixConnectivityInfo;
                if (string.IsNullOrEmpty(resourceString))
                {
                    return null;
                }
 
                // The serializer reads from a stream, so the string is written into a memory
                // stream, flushed and rewound; without the flush and the reset, ReadObject would
                // find no data.
                using (var stream = new MemoryStream())
                using (var sw = new StreamWriter(stream))
                {
                    sw.Write(resourceString);
                    sw.Flush();
                    stream.Position = 0;

                    var serializer = new DataContractJsonSerializer(typeof(DalrinixConnectivityInfo));
                    dalrinixConnectivityInfo = (DalrinixConnectivityInfo)serializer.ReadObject(stream);                 
                }

                // For example, with TimeoutSeconds 0, entries with TimeoutInSeconds 0 and 10 end
                // up as 5 and 10; with TimeoutSeconds 8 they become 8 and 10.
                var timeoutSeconds = dalrinixConnectivityInfo.TimeoutSeconds == 0
                    ? DefaultConnectionTimeoutSeconds
                    : dalrinixConnectivityInfo.TimeoutSeconds;

                foreach (var testItem in dalrinixConnectivityInfo.DalrinixConnectivity.Where(testItem => testItem.TimeoutInSeconds == 0))
                {
                    testItem.TimeoutInSeconds = timeoutSeconds;
                }
            }
            catch (Exception ex)
            {
                Logger.Warning($"{nameof(DalrinixTest)}.{nameof(ReadInternalNetworkTestConfig)}() - Error reading resource file: {ex}");
            }
            return dalrinixConnectivityInfo;
        }
    }
}

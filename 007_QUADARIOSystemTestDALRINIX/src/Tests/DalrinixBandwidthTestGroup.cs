using QUADARIO.SystemTest.DALRINIX.Tests.BandwidthConnection;
using QUADARIO.SystemTest.DALRINIX.Tests.TestGroups;
using QUADARIO.SystemTest.SubGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests
{
    /// <summary>
    /// Bandwidth sub-group under "#group.DALRINIX" that fills the shared test list with six
    /// transfer tests, all pointed at the same data-center address. The static GroupId and
    /// TestGroupName are readable without an instance, and the constructor copies them into the
    /// base fields used to show and place the group.
    /// </summary>
    public class DalrinixBandwidthTestGroup : DalrinixBaseTestGroup
    {
        public static string GroupId
        {
            get { return "#group.DALRINIX.bandwidth.connection"; }
        }

        public static string TestGroupName
        {
            get { return "DALRINIX Bandwidth Connection"; }
        }

        public DalrinixBandwidthTestGroup(DisplayableList testCaseList)
            : base(testCaseList)
        {
            _title = TestGroupName;
            this._parentGroupId = "#group.DALRINIX";
            this._groupId = GroupId;
            this._groupName = TestGroupName;
        }

        /// <summary>
        /// subGroupInfo is ignored here; the six tests are added unconditionally on each call, so
        /// calling this twice adds duplicates to the shared list.
        /// </summary>
        public override void AddTestCases(object subGroupInfo = null)
        {
            // Add all subtests into the group's subtest collection (in the correct order).
            string testUrl = SystemTestProxy.Instance.DataCenter;
             
            // Internet Connectivity-related test cases
            TestCaseList.Add(new InternetBandwidthDownloadTest(testUrl));
            TestCaseList.Add(new InternetBandwidthUploadTest(testUrl));
            TestCaseList.Add(new InternetBandwidthLatencyTest(testUrl));
            
            // Delivery Direct-related test cases
            TestCaseList.Add(new PrivateBandwidthDownloadTest(testUrl));
            TestCaseList.Add(new PrivateBandwidthUploadTest(testUrl));
            TestCaseList.Add(new PrivateBandwidthLatencyTest(testUrl));
        }
    }
}

/*
 * Network connection sub-group that turns each non-null connectivity item into a host-access test.
 * It carries this group's id and name and uses the proxy settings in effect when the group is
 * filled.
 */
using System.Collections.Generic;

using QUADARIO.SystemTest.DALRINIX.Util;
using QUADARIO.SystemTest.SubGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests.TestGroups
{
    public class DalrinixNetworkConnectionTestGroup : DalrinixBaseTestGroup
    {
        public static string GroupId
        {
            get { return "#group.DALRINIX.Network.Connection"; }
        }

        public static string TestGroupName { get { return "DALRINIX Network Connection"; } }

        public DalrinixNetworkConnectionTestGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            this._title = TestGroupName ?? string.Empty;
            this._parentGroupId = "#group.DALRINIX";
            this._groupId = GroupId;
            this._groupName = TestGroupName;
        }

        /// <summary>
        /// Unlike the sibling network groups, which accept any IEnumerable, the cast requires a
        /// List&lt;DalrinixConnectivityItem&gt;. An array or other sequence of items therefore adds
        /// no tests.
        /// </summary>
        public override void AddTestCases(object subGroupInfo = null)
        {
            if (subGroupInfo == null)
                return;
            List<DalrinixConnectivityItem> dalrinixConnectivityItems = subGroupInfo as List<DalrinixConnectivityItem>;
            if (dalrinixConnectivityItems == null)
                return;

            foreach (DalrinixConnectivityItem dalrinixConnectivityItem in dalrinixConnectivityItems)
            {
                // A null item is skipped rather than aborting the loop, so the remaining items
                // still produce tests.
                if (dalrinixConnectivityItem == null)
                    continue;
                DalrinixNetworkTest dalrinixNetworkTest = new DalrinixNetworkTest(dalrinixConnectivityItem);
                TestCaseList.Add(new NetworkConnection.GenericDalrinixNetworkTest(dalrinixNetworkTest, dalrinixConnectivityItem.TestId
                    , GroupId, TestGroupName, SystemTestProxy.Instance.DalrinixNetworkProxyIp, SystemTestProxy.Instance.DalrinixNetworkProxyPort));
            }
        }
    }
}

using System.Collections.Generic;

using QUADARIO.SystemTest.DALRINIX.Util;
using QUADARIO.SystemTest.SubGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests.TestGroups
{
    /// <summary>
    /// Network connection sub-group covering both networks. For each non-null connectivity item
    /// passed in, it builds one GenericDalrinixNetworkTest that uses the item's own test id, this
    /// group's id and name, and the current network proxy settings.
    /// </summary>
    public class DalrinixNetworkConnectionAllNetworkGroup : DalrinixBaseTestGroup
    {
        public static string GroupId
        {
            get { return "#group.DALRINIX.Network.Connection.All"; }
        }

        public static string TestGroupName { get { return "DALRINIX Network Connection - Both Networks (Internet and Delivery Direct)"; } }

        public DalrinixNetworkConnectionAllNetworkGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            this._title = TestGroupName;
            this._parentGroupId = "#group.DALRINIX";
            this._groupId = GroupId;
            this._groupName = TestGroupName;
        }

        public override void AddTestCases(object subGroupInfo = null)
        {
            // Adds nothing unless subGroupInfo is a sequence of DalrinixConnectivityItem; any
            // other type is dropped silently by the 'as' cast below.
            if (subGroupInfo == null)
                return;
            IEnumerable<DalrinixConnectivityItem> dalrinixConnectivityItems = subGroupInfo as IEnumerable<DalrinixConnectivityItem>;
            if (dalrinixConnectivityItems == null)
                return;

            foreach (DalrinixConnectivityItem dalrinixConnectivityItem in dalrinixConnectivityItems)
            {
                if (dalrinixConnectivityItem == null)
                    continue;
                DalrinixNetworkTest dalrinixNetworkTest = new DalrinixNetworkTest(dalrinixConnectivityItem);
                // The proxy IP and port are read from the singleton once for each item, so each
                // test keeps the values current when the group was filled.
                TestCaseList.Add(new NetworkConnection.GenericDalrinixNetworkTest(dalrinixNetworkTest, dalrinixConnectivityItem.TestId
                    , GroupId, TestGroupName, SystemTestProxy.Instance.DalrinixNetworkProxyIp, SystemTestProxy.Instance.DalrinixNetworkProxyPort));
            }
        }
    }
}

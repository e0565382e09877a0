/*
 * Three more DALRINIX network sub-groups, each a child of "#group.DALRINIX". The Delivery Direct
 * and Internet groups build one host-access test for each non-null connectivity item they are
 * handed, using the item's test id and the proxy in effect when filled. The General group ignores
 * its argument and adds the DNS address test. Which items belong to which network is decided by
 * whoever passes them in, because these groups add every item they receive.
 */
using System.Collections.Generic;

using QUADARIO.SystemTest.DALRINIX.Util;
using QUADARIO.SystemTest.SubGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests.TestGroups
{
    public class DalrinixNetworkConnectionDeliveryDirectGroup : DalrinixBaseTestGroup
    {
		public static string GroupId
        {
            get { return "#group.DALRINIX.Network.Connection.DeliveryDirect"; }
        }

		public static string TestGroupName { get { return "DALRINIX Network Connection - Delivery Direct Only"; } }

        public DalrinixNetworkConnectionDeliveryDirectGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            this._title = TestGroupName;
            this._parentGroupId = "#group.DALRINIX";
            this._groupId = GroupId;
            this._groupName = TestGroupName;
        }

        public override void AddTestCases(object subGroupInfo = null)
        {
            // Returns without adding when subGroupInfo is null or not an IEnumerable of
            // DalrinixConnectivityItem.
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
                // Each test is tagged with this group's id and name, so its results are listed
                // under Delivery Direct even though the item itself supplies the test id.
                TestCaseList.Add(new NetworkConnection.GenericDalrinixNetworkTest(dalrinixNetworkTest, dalrinixConnectivityItem.TestId
                    , GroupId, TestGroupName, SystemTestProxy.Instance.DalrinixNetworkProxyIp, SystemTestProxy.Instance.DalrinixNetworkProxyPort));
            }
        }
    }

    public class DalrinixNetworkConnectionInternetOnlyGroup : DalrinixBaseTestGroup
    {
        public static string GroupId
        {
            get { return "#group.DALRINIX.Network.Connection.Internet"; }
        }

        public static string TestGroupName { get { return "DALRINIX Network Connection - Internet Only"; } }

        public DalrinixNetworkConnectionInternetOnlyGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            this._title = TestGroupName;
            this._parentGroupId = "#group.DALRINIX";
            this._groupId = GroupId;
            this._groupName = TestGroupName;
        }

        public override void AddTestCases(object subGroupInfo = null)
        {
            // Same guards as the Delivery Direct group: no tests unless an item sequence is
            // passed, and null entries are skipped.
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
                // The proxy values come from SystemTestProxy.Instance at this moment, so later
                // changes to the proxy do not reach tests already added.
                TestCaseList.Add(new NetworkConnection.GenericDalrinixNetworkTest(dalrinixNetworkTest , dalrinixConnectivityItem.TestId
                    , GroupId, TestGroupName, SystemTestProxy.Instance.DalrinixNetworkProxyIp, SystemTestProxy.Instance.DalrinixNetworkProxyPort));
            }  
        }
    }

    public class DalrinixNetworkGeneralGroup : DalrinixBaseTestGroup
    {
        public static string GroupId
        {
            get { return "#group.DALRINIX.Network.General"; }
        }

        public static string TestGroupName { get { return "DALRINIX Network General Information"; } }

        public DalrinixNetworkGeneralGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            this._title = TestGroupName;
            this._parentGroupId = "#group.DALRINIX";
            this._groupId = GroupId;
            this._groupName = TestGroupName;
        }

        /// <summary>
        /// subGroupInfo is ignored, and each call adds one DnsIpAddressesTest.
        /// </summary>
        public override void AddTestCases(object subGroupInfo = null)
        {
            TestCaseList.Add(new NetworkConnection.DnsIpAddressesTest());
        }
    }
}

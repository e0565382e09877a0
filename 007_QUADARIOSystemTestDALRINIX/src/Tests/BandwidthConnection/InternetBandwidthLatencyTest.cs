/*
 * Measures average internet latency to three regions and over an AMER failover link in parallel.
 * It then reports whether the region the result ranks best equals the proxy's data center.
 * GetValue waits for all four probes and stores a DalrinixLatencyResult in the shared
 * BandwidthTestResult property. It then picks one of two sentences for _rawValue and calls
 * CreateExpectedResultsList to build the table and register both informational entries. Any
 * exception leaves a -1 result and adds no entries.
 */
namespace QUADARIO.SystemTest.DALRINIX.Tests.BandwidthConnection
{
    using System;
    using System.Threading.Tasks;
    using QUADARIO.SystemTest;
    using QUADARIO.SystemTest.Core.Dalrinix;
    using QUADARIO.SystemTest.Messages;
    using QUADARIO.SystemTest.TestEngine;

    /// <summary>
    /// Internet latency test
    /// </summary>
    public class InternetBandwidthLatencyTest : DalrinixBandwidthTestBase
    {
        /// <summary>
        /// BandwidthTestType is set to Latency here, unlike the throughput tests in the same group.
        /// </summary>
        public InternetBandwidthLatencyTest(string homeLocation)
            : base(homeLocation)
        {
            _title = Messages.DALRINIX_INTERNET_AVG_LATENCY_DESC;
            _groupId = DalrinixBandwidthTestGroup.GroupId;
            _testId = "Dalrinix.InternetLatency";
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = DalrinixBandwidthTestGroup.TestGroupName;
            IsHelpAvailable = false;
            BandwidthTestType = DalrinixBandwidthResultType.Latency;
        }

        protected override void GetValue()
        {
            try
            {
                // Each probe passes "0" and true, where the throughput tests pass "2700000" and
                // false. The four calls run concurrently, so the total wait is roughly that of the
                // slowest region.
                Task<int> taskApac = Task<int>.Factory.StartNew(() => NetworkTestEngine.Instance.TestLatency("DT_INTERNET_MAIN", "0", true, "APAC"));
                Task<int> taskEmea = Task<int>.Factory.StartNew(() => NetworkTestEngine.Instance.TestLatency("DT_INTERNET_MAIN", "0", true, "EMEA"));
                Task<int> taskAmer = Task<int>.Factory.StartNew(() => NetworkTestEngine.Instance.TestLatency("DT_INTERNET_MAIN", "0", true, "AMER"));
                // The failover probe targets the failover internet link and reuses region AMER.
                Task<int> taskAmerFailover = Task<int>.Factory.StartNew(() => NetworkTestEngine.Instance.TestLatency("DT_INTERNET_FAILOVER", "0", true, "AMER"));
                // Reading Result in sequence blocks until each probe ends. A faulted probe
                // rethrows as AggregateException here, which lands in the catch.
                int apac = taskApac.Result;
                int emea = taskEmea.Result;
                int amer = taskAmer.Result;
                int amerFailover = taskAmerFailover.Result;
                // A latency result object is stored in the same property the throughput tests use,
                // and its arguments are positional: APAC, EMEA, AMER, AMER failover.
                BandwidthTestResult = new DalrinixLatencyResult(apac, emea, amer, amerFailover);
                // A null data center becomes "Unknown" before the comparison.
                string dataCenter = SystemTestProxy.Instance.DataCenter == null ? "Unknown" : SystemTestProxy.Instance.DataCenter;
                // The two sentences must stay identical to the names of the entries added below.
                _rawValue = BandwidthTestResult.FastestRegion.Equals(dataCenter)
                    ? "Local data center and best bandwidth Region is matched"
                    : "Local data center and best bandwidth Region does not matched";
                CreateExpectedResultsList();
            }
            catch (Exception ex)
            {
                // Every region gets -1. _rawValue is not updated and no expected entries are added
                // on this path.
                BandwidthTestResult = new DalrinixLatencyResult(-1, -1, -1, -1);
                Logger.Error(string.Format("Error in InternetBandwidthLatencyTest.GetValue(), message = [{0}]", ex.ToString()));
            }
        }

        /// <summary>
        /// Create the expected results list
        /// </summary>
        private void CreateExpectedResultsList()
        {
            // Needs BandwidthTestResult to be set first. Both entries share this table.
            Description = BandwidthTestResult.GetTableFormatDesc(HomeLocation, ColumnHeaderDisplay);
            // Both entries are INFORMATION; only the identifier separates match from notmatch.
            AddTestResult(new TestResult("Local data center and best bandwidth Region is matched",
                "dalrinix.bandwidth.internet.latency.info.match", TestStatus.INFORMATION, Description, null));
            AddTestResult(new TestResult("Local data center and best bandwidth Region does not matched",
                "dalrinix.bandwidth.internet.latency.info.notmatch", TestStatus.INFORMATION, Description, null));
        }
    }
}

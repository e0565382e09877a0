namespace QUADARIO.SystemTest.Core.Dalrinix
{
    public enum DalrinixBandwidthResultType
    {
        Bandwidth,
        Latency
    }

    /// <summary>
    /// Base of the DALRINIX bandwidth and latency tests; HomeLocation is the data centre the user
    /// belongs to, marked in the result table.
    /// </summary>
    public class DalrinixBandwidthTestBase : Test
    {
        public DalrinixBandwidthTestBase(string homeLocation)
        {
            HomeLocation = homeLocation;
        }

        public string HomeLocation { get; private set; }

        public DalrinixBandwidthResultType BandwidthTestType { get; set; }

        public DalrinixRegionResult BandwidthTestResult { get; set; }

        /// <summary>
        /// Read when the table is built, since subclasses set BandwidthTestType after this
        /// constructor.
        /// </summary>
        public string ColumnHeaderDisplay
        {
            get { return BandwidthTestType == DalrinixBandwidthResultType.Latency ? "Latency (ms)" : "Bandwidth (kbit/s)"; }
        }
    }
}

using System.Globalization;
using System.Text;

namespace QUADARIO.SystemTest.Core.Dalrinix
{
    /// <summary>
    /// The four measurements of one bandwidth or latency test: APAC, EMEA and AMER over the main
    /// link and AMER over the failover link. A value of -1 means the endpoint could not be reached.
    /// </summary>
    public abstract class DalrinixRegionResult
    {
        private const string NotAvailableText = "n/a";
        private static readonly string[] Regions = { "APAC", "EMEA", "AMER", "AMER" };
        private static readonly string[] RowNames = { "APAC", "EMEA", "AMER", "AMER (failover)" };
        private readonly int[] _values;

        protected DalrinixRegionResult(int apac, int emea, int amer, int amerFailover)
        {
            _values = new[] { apac, emea, amer, amerFailover };
        }

        protected abstract bool IsBetter(int value, int best);

        /// <summary>
        /// The region of the best non-negative value, or "n/a" when no endpoint was reached.
        /// </summary>
        public string FastestRegion
        {
            get
            {
                var region = NotAvailableText;
                var best = -1;
                for (var i = 0; i < _values.Length; i++)
                {
                    if (_values[i] < 0 || (best >= 0 && !IsBetter(_values[i], best)))
                        continue;
                    best = _values[i];
                    region = Regions[i];
                }
                return region;
            }
        }

        public string GetTableFormatDesc(string homeLocation, string columnHeader)
        {
            var table = new StringBuilder();
            table.AppendFormat("{0,-24}{1}", "Region", columnHeader).AppendLine();
            for (var i = 0; i < _values.Length; i++)
            {
                var row = RowNames[i] + (Regions[i] == homeLocation ? " (home)" : string.Empty);
                var value = _values[i] < 0 ? NotAvailableText : _values[i].ToString(CultureInfo.InvariantCulture);
                table.AppendFormat("{0,-24}{1}", row, value).AppendLine();
            }
            return table.ToString().TrimEnd();
        }
    }

    /// <summary>
    /// Rates in kbit/s; the highest wins.
    /// </summary>
    public class DalrinixBandwidthResult : DalrinixRegionResult
    {
        public DalrinixBandwidthResult(int apac, int emea, int amer, int amerFailover)
            : base(apac, emea, amer, amerFailover)
        {
        }

        protected override bool IsBetter(int value, int best)
        {
            return value > best;
        }
    }

    /// <summary>
    /// Round-trip times in ms; the lowest wins.
    /// </summary>
    public class DalrinixLatencyResult : DalrinixRegionResult
    {
        public DalrinixLatencyResult(int apac, int emea, int amer, int amerFailover)
            : base(apac, emea, amer, amerFailover)
        {
        }

        protected override bool IsBetter(int value, int best)
        {
            return value < best;
        }
    }
}

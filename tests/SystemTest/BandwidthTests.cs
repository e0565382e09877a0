/*
 * Runs the three internet bandwidth tests, once against a local data-centre server configured from
 * NetworkTestEngine.settings and once with nothing listening.
 */
using System;
using System.IO;
using System.Linq;
using QUADARIO.SystemTest;
using QUADARIO.SystemTest.Core.Dalrinix;
using QUADARIO.SystemTest.DALRINIX.Tests.BandwidthConnection;
using Xunit;

namespace Tests.SystemTest
{
    public class BandwidthTests
    {
        private const string Matched = "Local data center and best bandwidth Region is matched";
        private const string NotMatched = "Local data center and best bandwidth Region does not matched";

        // Runs the test with EMEA as the home data centre and returns the four values of its table.
        private static string[] Run(DalrinixBandwidthTestBase test)
        {
            SystemTestProxy.Instance.DataCenter = "EMEA";
            // The result ID depends on which region was fastest, so either outcome passes as long
            // as it agrees with BandwidthTestResult.
            test.Run();

            Assert.Equal(TestStatus.INFORMATION, test.Status);
            Assert.Equal(test.BandwidthTestResult.FastestRegion == "EMEA" ? Matched : NotMatched, test.ResultId);
            // The first description line is skipped, and each remaining row yields its last
            // space-separated word. For example, a row "EMEA 1234" gives "1234".
            return test.Description.Split('\n').Skip(1).Select(row => row.Trim().Split(' ').Last()).ToArray();
        }

        [Theory]
        [InlineData(typeof(InternetBandwidthDownloadTest))]
        [InlineData(typeof(InternetBandwidthUploadTest))]
        [InlineData(typeof(InternetBandwidthLatencyTest))]
        public void Measures_four_regions_against_the_stand_in(Type testType)
        {
            var settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetworkTestEngine.settings");
            using (new DataCentreTestServer.DataCentreTestServer(settings))
            {
                var values = Run((DalrinixBandwidthTestBase)Activator.CreateInstance(testType, "EMEA"));

                Assert.Equal(4, values.Length);
                // Every region must report a whole, non-negative number, so none may come back as
                // n/a.
                Assert.All(values, value => Assert.True(int.Parse(value) >= 0));
            }
        }

        [Fact]
        public void Unreachable_endpoints_still_report()
        {
            var test = new InternetBandwidthDownloadTest("EMEA");
            // No data-centre server is started here, so every region reports n/a. EMEA cannot then
            // be the fastest region, so the result is NotMatched.
            var values = Run(test);

            Assert.Equal(new[] { "n/a", "n/a", "n/a", "n/a" }, values);
            Assert.Equal(NotMatched, test.ResultId);
        }
    }
}

/*
 * Runs single prerequisite tests and checks the result ID, status, description and recommendation
 * that each one selects. Physical memory takes its two readings from mock strings, where n/a means
 * no reading. The other tests read the environment they run in, and some tests change environment
 * variables and restore them afterwards.
 */
using System;
using System.IO;
using QUADARIO.SystemTest;
using QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware;
using QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteSoftware;
using Xunit;

namespace Tests.SystemTest
{
    public class TestRunTests
    {
        /// <summary>
        /// The mocks replace the memory readings, so the selected result depends only on these two
        /// strings.
        /// </summary>
        private static DalrinixPhysicalMemory RunMemory(string installed, string usable)
        {
            var test = new DalrinixPhysicalMemory { PhysicalMemoryMock = installed, UsableMemoryMock = usable };
            test.Run();
            return test;
        }

        [Theory]
        [InlineData("1.5", "n/a", "notEnoughMemory", TestStatus.Failure)]
        [InlineData("n/a", "1.95", "vmMemoryOK", TestStatus.Success)]
        [InlineData("n/a", "1.9", "vmMemoryTooLow", TestStatus.Failure)]
        [InlineData("n/a", "n/a", "unableToRetrieveDataError", TestStatus.Warning)]
        public void Physical_memory_selects_its_result_from_the_readings(string installed, string usable, string resultId, TestStatus status)
        {
            var test = RunMemory(installed, usable);

            Assert.Equal(resultId, test.ResultId);
            Assert.Equal(status, test.Status);
        }

        [Fact]
        public void Selected_result_fills_placeholders_and_falls_back_to_the_defaults()
        {
            // notEnoughMemory has no description of its own, so the default one is shown.
            var memory = RunMemory("1.5", "n/a");
            // The missing usable reading is printed as "-" inside the default description's
            // placeholders.
            Assert.Equal("Installed: 1.5 GB, usable: - GB", memory.Description);
            Assert.Equal("Minimum requirement: 2.0 GB. Recommended: 8.0 GB.", memory.Recommendation);

            // The vmMemoryOK description shows only the usable value with its unit.
            Assert.Equal("1.95 GB", RunMemory("n/a", "1.95").Description);

            // Both language results have no recommendation, so the default one is shown.
            var language = new UserPreferredLanguage();
            language.Run();
            // The expected sentence lists the languages the test accepts.
            Assert.Equal("Supported Languages: English, French, German, Japanese, Simplified Chinese and Traditional Chinese.", language.Recommendation);
        }

        [Fact]
        public void Chinese_China_and_Taiwan_are_supported_languages()
        {
            Assert.All(new ushort[] { 0x0804, 0x0404 }, id => Assert.True(Enum.IsDefined(typeof(DalrinixSupportedLanguageId), id)));
        }

        [Fact]
        public void Write_privilege_fails_for_a_folder_the_user_cannot_write_to()
        {
            // Root may write to any ordinary folder, so the read-only /proc stands for one without
            // write access.
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.GetTempPath());
            // LOCALAPPDATA goes to the temp folder and PROGRAMFILES to /proc. Both are reset to
            // unset in finally, so later tests never see these values.
            Environment.SetEnvironmentVariable("PROGRAMFILES", "/proc");
            try
            {
                var test = new WritePrivilege();
                test.Run();

                Assert.Equal("NoPermission", test.ResultId);
                // This test reports Failed, a different member from the Failure used by the memory
                // and connection tests.
                Assert.Equal(TestStatus.Failed, test.Status);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", null);
                Environment.SetEnvironmentVariable("PROGRAMFILES", null);
            }
        }

        [Fact]
        public void Screen_tests_read_the_xvfb_screen()
        {
            var resolution = new DalrinixScreenResolution();
            resolution.Run();
            var depth = new DalrinixDisplayColorDepth();
            depth.Run();

            Assert.Equal(TestStatus.Success, resolution.Status);
            // These values match the virtual screen the tests run on: 1280 by 1024 pixels at 32
            // bits per pixel.
            Assert.Equal("1280 x 1024", resolution.Description);
            Assert.Equal(TestStatus.Success, depth.Status);
            Assert.Equal("32-bit per pixel", depth.Description);
        }

        [Fact]
        public void Operating_system_without_data_cannot_be_retrieved()
        {
            var test = new DalrinixSupportedOperatingSystem();
            // No mock is set, so the result comes from the host it runs on, which must yield no
            // operating system data.
            test.Run();

            Assert.Equal("CannotRetrieveData", test.ResultId);
            Assert.Equal(TestStatus.Error, test.Status);
        }
    }
}

/*
 * Tests for installer helpers: expanding environment variables inside a path, checking whether a
 * URL answers with status 200 using a loopback HTTP server, and refusing to uncompress an archive
 * that does not exist.
 */
using System;
using System.IO;
using EikonInstaller;
using Xunit;

namespace Tests.EikonInstaller
{
    public class UtilitiesTests
    {
        [Fact]
        public void ExpandEnvVariable_ExpandsSetVariablesAndLeavesUnsetOnes()
        {
            Environment.SetEnvironmentVariable("EIKONINSTALLER_TEST_DIR", "C:\\Temp");
            try
            {
                string result = "";
                // The expansion arrives through the ref argument. A variable that is not set keeps
                // its percent signs unchanged.
                Utilities.ExpandEnvVariable("%EIKONINSTALLER_TEST_DIR%\\Eikon\\%EIKONINSTALLER_TEST_UNSET%", ref result);

                Assert.Equal("C:\\Temp\\Eikon\\%EIKONINSTALLER_TEST_UNSET%", result);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EIKONINSTALLER_TEST_DIR", null);
            }
        }

        [Theory]
        [InlineData("http", "found", true)]
        [InlineData("http", "missing", false)]
        [InlineData("ftp", "found", false)]
        public void URLExists_IsTrueOnlyForAnHttpAddressThatAnswers200(string scheme, string path, bool expected)
        {
            // The server answers 200 for the path /found and 404 for any other path.
            using (var server = new LoopbackServer(context => context.Response.StatusCode = context.Request.Url.AbsolutePath == "/found" ? 200 : 404))
            {
                string url = scheme + server.Url.Substring("http".Length) + path;

                Assert.Equal(expected, Utilities.URLExists(url));
            }
        }

        [Fact]
        public void Uncompress7zip_OfAMissingFileIsFalse()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ei-" + Guid.NewGuid().ToString("N"));

            // The folder is never created, and the call gives false rather than throwing.
            Assert.False(Utilities.uncompress7zip(Path.Combine(folder, "missing.eik"), folder));
        }
    }
}
